/*
 * Builds a SharewareLock for fixed company and product names, applies an optional unlock or expire
 * command, and prints the demo days left, returning 1 if the lock rejects its arguments.
 */
using System;
using SharewareLibrary;

namespace Example
{
    /// <summary>
    /// Locks this example to a product key: Example.exe registrationString [unlock|expire]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                // With no arguments, an empty registration string is passed.
                SharewareLock sharewareLock = new SharewareLock(args.Length > 0 ? args[0] : "", "ExampleCompany", "ExampleProduct");

                // Any second argument other than unlock or expire is ignored.
                if (args.Length > 1 && args[1] == "unlock")
                    sharewareLock.Unlock();
                else if (args.Length > 1 && args[1] == "expire")
                    sharewareLock.ExpireDemoPeriod();

                Console.WriteLine("Demo days remaining: " + sharewareLock.DemoDaysRemaining);
                return 0;
            }
            catch (ArgumentOutOfRangeException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
