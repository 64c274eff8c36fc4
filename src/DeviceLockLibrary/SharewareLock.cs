using System;
using Microsoft.Win32;
using System.Security.Cryptography;
#pragma warning disable CS8632
namespace SharewareLibrary
{
    /// <summary>
    /// The SharewareLock class allows a developer to distribute a device-locked application that has a demo time period.
    /// </summary>
    public class SharewareLock
    {
        // ==========================================================================================
        #region Static, private members of the SharewareLock class

        /// <summary>
        /// The modulus used for encoding and decoding
        /// </summary>
        private static readonly BigInteger P;
        /// <summary>
        /// The value N
        /// </summary>
        private static readonly BigInteger N;
        /// <summary>
        /// The value Q
        /// </summary>
        private static readonly BigInteger Q;

        /// <summary>
        /// The base element used for encoding
        /// </summary>
        private static readonly BigInteger J;

        /// <summary>
        /// The exponent, derived from the digits of P
        /// </summary>
        private static readonly BigInteger E;

        /// <summary>
        /// The value J^E (mod P)
        /// </summary>
        private static readonly BigInteger G;

        /// <summary>
        /// The encoded key in the registry where the Product key pairs are stored.
        /// </summary>
        private static readonly string HKCU_ProdKeys;

        /// <summary>
        /// The encoded registry subkey in which the Product keys are store.  
        /// This key is stored off of the key determined by the constructor.
        /// </summary>
        private static readonly string HKCU_Key;

        /// <summary>
        /// Static contructor to initialize static variables.
        /// </summary>
        static SharewareLock()
        {
            // Modulus
            P = new BigInteger(StringHelpers.FromBase64Text("MQAxADYANQA3ADgANwA2ADcANAAzADgAOQA3ADEAMwA2ADkAOQAzADMANgAwADYAMwAxADYAOAA5ADQAMAA0ADQAMgA1ADUAMAAxADEANwAxADAAMAAxADYAOAAxADcANgA0ADgAOQA4ADgAMwA3ADUAMAAzADUANAA0ADgANAA5ADEAMQAyADcANQA1ADQANgA4ADgANwAyADMAMwA4ADQAMQAwADMAOQA2ADMAMAA3ADUANgA0ADEANQA3ADcAMwA3ADMAMAA5ADkANwA5ADEAOAA3ADMAOAAzADEAMwA1ADEAOQAwADQANwA3ADgAMwA3ADYAMwAzADgAMAA5ADUANQAxADIAMQAzADUAMQAyADQAOAAwADEAMAAwADkANwA5ADgAMQA3ADkANgA3ADUANQAxAA=="), 10);

            N = new BigInteger(StringHelpers.FromBase64Text("OQA4ADUANgA5ADcAMgAzADMAMgAxADgANQA0ADMAMwAyADQAMQA1ADEAMQA2ADUAMgA3ADMAMQA4ADUAMgAxADMAOQA1ADcAMwAzADgAOQA2ADcAMwAyADIAMgA3ADQAOAA2ADMAMwA2ADEAMQAzADMAMgA0ADMAMQA0ADIANQA1ADgAOAA5ADgANwAyADMAMgAxADUANgA1ADQAMQA5ADIAOAA3ADMAMwAyADgANwA2ADEAMgAxADgANAA2ADAAMAA4ADEANQA1ADQAMQAyADMAMwA2ADUANAA0ADIAMQA1ADYANwA2ADEAMgAxADgANgA1ADcAMAAyADEAOQAwADEAOQA1ADUAMwAyADEANAA4ADcANwA3ADEAMgAxADAAOQAwADcAMgAxADEAMQAzADQANwA="), 10);

            Q = new BigInteger(StringHelpers.FromBase64Text("MwAyADUAOAA5ADQANQA1ADMAMwAzADIAMQAxADcANwAxADIAMQA1ADYAMwAwADYAMQA4ADkANQAwADAANwAzADQANQA2ADIAMAAzADQAMgAyADUANgAwADAAOAA3ADgAOAAzADIAMQAyADQAMAA1ADkAOAA3ADAANwA4ADYAOAA0ADcANgA1ADEAMAAyADQANQAxADMANAAwADQAOAA4ADYAMgAyADMANgAyADQAMAA2ADEAOAA5ADgANwA3ADgAOQAxADAAOAA5ADAAMwAyADEANwA3ADIAMwA1ADIAMgAwADkAMAA5ADgANwA4ADcAMAAzADYAMAAxADIAMQA1ADAANAAyADEAOQA4ADcAMAA1ADMAMAA4ADAAMwAxADYANgAyADAAMwA5ADgAMQA2ADIAMQA="), 10);

            J = (BigInteger)202;

            // Derived from the digits of P
            E = DeriveExponent();

            G = J.modPow(E, P);

            // Random registry key in which to store the product keys (encrypted)
            HKCU_ProdKeys = StringHelpers.FromBase64Text("QQBDAEQARgA0ADUANgBBAEQAOAAzAEEAMQBCADMAQwAzAEEARgAxAEQARgA1ADIANgA4AEEARgA1ADQANQA5ADEANwAxAEQAMgA5ADkAOAA1ADUAMwAwADYAQgA2ADcANwA4AEEAMgBEAEMAOAA5AEIAQwBDAEUARgAzAEQANQA3AEIARQA1AEYANAA0AEQAQgAyADUARQA2AEEANQBFADMAQgBBAEEAOQA5AEEARQA1AEMAOQA0ADAANABEAEUANAAwADQAMAAwAEMAMwA1AEYANgAxADAAQgBBADMANgA1AEIAQwA0AEEARQBEADkANABEADQAMwBBADcANQBEAA==");
            HKCU_Key = StringHelpers.FromBase64Text("NgBFAEQAMwBCADcANQBEADkARgA4ADYARgBBAEEANgBBAEMARgAzAEEAMwA1ADgAMwAyADYAMwAyADIARgBGADYARABFAEYANwBDAEMARgA3ADkANwAxADIANAAyADUARgAzAEMAMQA4AEMAQwBCADQARQAwADQANwBDADMAOAAzAEQAOQAyAEMAMQAyAEYAMwBDADcARgA3AEQAQQA5ADYANwA5AEMAMwAxADYANgA0ADcAOQAxADEAMwAxAEYANwBFADgAOABGAEEANQA4AEMANgAxADkAOABFAEMAOQBGAEUANwA5ADUAMQA1ADcARQA1AEUARAAzADEAMAA1AA==");
        }
        #endregion

        // ==========================================================================================
        /// <summary>
        /// The SharewareLock constructor initializes a product for use with a product key and demo
        /// time period.
        /// </summary>
        /// <param name="RegistrationString">User-supplied product key</param>
        /// <param name="HKCU_Company">Value of the HKEY_CURRENT_USER Company subkey in which to check for the product key</param>
        /// <param name="HKCU_Product">Value of the HKEY_CURRENT_USER Product subkey in which to check for the product key</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public SharewareLock(string RegistrationString, string HKCU_Company, string HKCU_Product)
        {
            string[] keys, slots;
            string decoded;
            string skey_hex, sskey_hex;
            int days;
            Guid myGuid, tempGuid;
            DateTime expDate;
            RegistryKey prodKey;
            string[] productKeySlots;
            bool bFound;

            // Define the nonsecure storage location
            nonsecureLocation = HKCU_Company + StringHelpers.FromBase64Text("XAA=") + HKCU_Product;

            // If the registration string is zero length then set the state accordingly
            if (RegistrationString == null || RegistrationString.Trim().Length == 0 )
                throw new ArgumentOutOfRangeException(RegistrationString, "Zero Length String");

            // We need to verify that there are three "H" in the string
            int count = 0;
            for (int i = 0; i < RegistrationString.Length; i++)
                if (RegistrationString[i].CompareTo('H') == 0)
                    count++;

            // There isn't three "H", so throw the exception
            if (count != 3)
                throw new ArgumentOutOfRangeException(RegistrationString, "Three Colons Not Found");

            // Split up the registration string into its keys using 'H' as the breaker
            keys = RegistrationString.Split(new char[] { 'H' });

            // ------------------------------------------------------------
            // Decode the Public Component of the Key (Exp Day, GUID)
            // This call throws an exception if the public component doesn't match the private component of
            // the key, hence causing the key validation to fail.  If this call doesn't throw an invalid key 
            // format exception, then you're ok.
            try
            {
                decoded = Decode(keys[0], keys[2]);

                // Not found
                if (decoded.IndexOf(StringHelpers.FromBase64Text("ZABIAA==")) != 0)
                    throw new ArgumentOutOfRangeException(RegistrationString, "Invalid Format Of The Public Key Component");
            }
            catch
            {
                throw new ArgumentOutOfRangeException(RegistrationString, "Invalid Format Of The Public Key Component");
            }

            // ------------------------------------------------------------
            // Split up the Keys into its components
            slots = decoded.Split(new char[] { 'H' });

            days = int.Parse(slots[1]);
            myGuid = new Guid(slots[2]);
            tempGuid = Guid.Empty;
            expDate = DateTime.Today;

            // ------------------------------------------------------------
            // Open the list of known Product Keys.
            prodKey = Registry.CurrentUser.OpenSubKey(Decode(HKCU_ProdKeys, HKCU_Key), true);

            // Get all the GUIDs and see what is available
            productKeySlots = prodKey.GetSubKeyNames();
            bFound = false;

            // Loop through the existing productkeys and set bFound to true if this key
            // is already there, so we don't create the entry.
            foreach( string productKeySlot in productKeySlots )
            {
                // If we can convert the guid, assume its a product key, if not, use an empty guid.
                try
                {
                    tempGuid = new Guid(productKeySlot);
                }
                catch
                {
                    tempGuid = Guid.Empty;
                }

                // See if we found it
                if (tempGuid.CompareTo(myGuid) == 0)
                    bFound = true;
            }

            // If we didn't find it, then add it.
            if (!bFound)
            {
                prodKey.CreateSubKey(StringHelpers.FromBase64Text("ewA=") + myGuid.ToString() + StringHelpers.FromBase64Text("fQA="));
            }

            // ------------------------------------------------------------
            // Update the demo info to match the new key only if this isn't the already licensed key.
            if (!bFound)
            {
                // Open the nonsecure storage
                prodKey = Registry.CurrentUser.OpenSubKey(nonsecureLocation, true);

                // If the nonsecure storage location doesn't exist then set up the expiration data
                // in the registry
                if (prodKey == null)
                {
                    // Open the up the nonsecure storage area and give it the encoded number of
                    // days that the demo expires in the near future.
                    prodKey = Registry.CurrentUser.CreateSubKey(nonsecureLocation);
                    expDate = expDate.AddDays((double)days);

                    // Encode the number of days we're taking the demo for
                    Private_Encode(expDate.ToLongDateString(), out sskey_hex, out skey_hex);

                    // Set the keys into the registry
                    prodKey.SetValue("k0", keys[0]);
                    prodKey.SetValue("k1", keys[1]);
                    prodKey.SetValue("ss", skey_hex);
                    prodKey.SetValue("s", sskey_hex);
                }

                // The key exists, so we will assume its in a valid state
                else
                    bFound = true;
            }

        }
        #region Private methods used to control the state of the object

        // ====================================================================
        /// <summary>
        /// Generates a pseudorandom signed integer
        /// </summary>
        /// <returns>a pseudorandom signed integer</returns>

        public static int NextRandomInt()
        {
            RNGCryptoServiceProvider randomNumber = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[4];
            // random number generator
            randomNumber.GetBytes(bytes);
            return Math.Abs(System.BitConverter.ToInt32(bytes, 0));
        }

        // ==========================================================================================
        /// <summary>
        /// Derives the exponent E from ten of the decimal digits of P.
        /// </summary>
        /// <returns>The exponent E</returns>
        private static BigInteger DeriveExponent()
        {
            BigInteger digits = new BigInteger(P.ToString().Substring(11, 10), 10);
            return new BigInteger(digits);
        }

        // ==========================================================================================
        /// <summary>
        /// This method encrypts the given value.  
        /// Use the static J and G and a random k to encrypt.
        /// </summary>
        /// <param name="plaintext">The unencrypted value</param>
        /// <param name="skey_hex">The value r = J^k (mod P) represented in hexidecimal</param>
        /// <param name="ks_hex">The value s = M*G^k (mod P) represented in hexidecimal</param>
        private static void Private_Encode(string plaintext, out string skey_hex, out string ks_hex)
        {
            BigInteger M = (BigInteger)0;
            BigInteger A = (BigInteger)256;
            int i;
            BigInteger Apow;

            // Convert plaintext to a bit stream M
            for (i = 0; i < plaintext.Length; i++)
            {
                // Compute A^i
                Apow = A.modPow((BigInteger)i, P);

                // Add existing value of M
                M = M + Apow * (BigInteger)(int)plaintext[i];
            }

            // Generate random key k
            int key = NextRandomInt() % 16777215 + 1;

            // Calculate r = J^k
            BigInteger skey = J.modPow((BigInteger)key, P);
            // Calculate s = M*(G^k)
            BigInteger ks = (M * (G.modPow((BigInteger)key, P))) % P;

            skey_hex = skey.ToHexString();
            ks_hex = ks.ToHexString();
        }

        // ==========================================================================================
        /// <summary>
        /// Decrypt the byte stream given.  To do this, we need to find the value "c" such that
        /// c = (r^E)^-1*s.  We get c, which is the byte stream.
        /// </summary>
        /// <param name="s">The hexidecimal representation of the value "r" as produced by the encoder.</param>
        /// <param name="r">The hexidecimal representation of the value "s" as produced by the encoder.</param>
        /// <returns>The decoded value</returns>
        private static string Decode(string s, string r)
        {
            // ----------------------------------------------------------------------------------------
            // Get the values
            BigInteger v1 = new BigInteger(s, 16);
            BigInteger v2 = new BigInteger(r, 16);

            // Translate the bit stream back to a string
            BigInteger temp = v1.modPow(E, P);
            BigInteger temp2 = (v2 * (temp.modInverse(P))) % P;

            // Convert back to a string
            string output = "";
            while (temp2 > (BigInteger)0)
            {
                BigInteger newchar = temp2 % (BigInteger)256;
                temp2 = temp2 / (BigInteger)256;
                int charcode = newchar.IntValue();
                output = output + ((char)(charcode));
            }

            return output;
        }
        #endregion

        // ==========================================================================================
        #region Public propeties of the SharewareLock object

        public int DemoDaysRemaining
        {
            get
            {
                int demoDaysRemaining = -1;
                string s, ss;
                RegistryKey prodKey;
                DateTime expiration;

                // First check to see if we should expire it
                try
                {
                    // We have an expiration for demo info, so lets use it
                    prodKey = Registry.CurrentUser.OpenSubKey(nonsecureLocation, false);
                    ss = prodKey.GetValue("ss").ToString();
                    s = prodKey.GetValue("s").ToString();

                    // Get the expiration date
                    expiration = DateTime.Parse(Decode(s, ss));
                    demoDaysRemaining = expiration.Subtract(DateTime.Today).Days;

                    // Check for overrun
                    if( expiration == DateTime.MinValue )
                        demoDaysRemaining = -1;
                }

                // Catch any exceptions such as parse exceptions or null references, etc., we do not
                // want to crash our program because a user has tampered with the registry.
                catch
                {
                    demoDaysRemaining = -1;
                }

                // Finally, make sure we expire it off if we can
                finally
                {
                    // Open up the nonsecure storage area
                    prodKey = Registry.CurrentUser.CreateSubKey(nonsecureLocation);

                    // If the time has expired, then set the expiration date/time to the minimum
                    if (demoDaysRemaining < 0)
                    {
                        expiration = DateTime.MinValue;

                        // Encode the expiration date
                        Private_Encode(expiration.ToLongDateString(), out s, out ss);

                        // Set the keys into the registry
                        prodKey.SetValue("ss", ss);
                        prodKey.SetValue("s", s);
                    }
                }
                return demoDaysRemaining;
            }
        }

        #endregion

        // ==========================================================================================
        #region Public methods of the SharewareLock object

        // ====================================================================
        /// <summary>
        /// This method will remove the demo period on the product by setting the expiration date
        /// to the largest possible value.
        /// </summary>

        public void Unlock()
        {
            string s, ss;
            RegistryKey prodKey = Registry.CurrentUser.OpenSubKey(nonsecureLocation, true);
            DateTime expiration = DateTime.MaxValue;

            // Encode the expiration date
            Private_Encode(expiration.ToLongDateString(), out s, out ss);

            // Set the keys into the registry
            prodKey.SetValue("ss", ss);
            prodKey.SetValue("s", s);
        }

        // ==========================================================================================
        /// <summary>
        /// This method will force the expiration date to be immediately, and will cause the
        /// DemoDaysRemaining function to always return negative numbers.
        /// </summary>

        public void ExpireDemoPeriod()
        {
            string s, ss;
            RegistryKey prodKey = Registry.CurrentUser.OpenSubKey(nonsecureLocation, true);
            DateTime expiration = DateTime.MinValue;

            // Encode the expiration date
            Private_Encode(expiration.ToLongDateString(), out s, out ss);

            // Set the keys into the registry
            prodKey.SetValue("ss", ss);
            prodKey.SetValue("s", s);
        }
        #endregion
        #region Private variables used to store the state of the object

        /// <summary>
        /// The HKEY_CURRENT_USER subkey where the demo information is stored
        /// </summary>
        private string nonsecureLocation;

        #endregion
    }
}
