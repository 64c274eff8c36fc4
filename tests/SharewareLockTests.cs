/*
 * Checks with xUnit that SharewareLock's constructor rejects malformed registration strings with
 * ArgumentOutOfRangeException and a matching message, and that NextRandomInt returns non-negative,
 * varying values.
 */
using System;
using System.Linq;
using Xunit;

namespace SharewareLibrary.Tests
{
    public class SharewareLockTests
    {
        /// <summary>
        /// Each branch of the constructor's key check refuses its kind of bad key.
        /// </summary>
        [Theory]
        [InlineData(" ", "Zero Length String")]
        [InlineData("1H2H3", "Three Colons Not Found")]
        [InlineData("1H2HZZH4", "Invalid Format Of The Public Key Component")]
        [InlineData("1H2H3H4", "Invalid Format Of The Public Key Component")]
        public void ConstructorRefusesBadKey(string registrationString, string message)
        {
            ArgumentOutOfRangeException e = Assert.Throws<ArgumentOutOfRangeException>(
                () => new SharewareLock(registrationString, "SharewareLockTests", "Product"));
            // Matching only the start allows any text the exception appends, such as a parameter
            // name.
            Assert.StartsWith(message, e.Message);
        }

        [Fact]
        public void NextRandomIntIsNonNegativeAndVaries()
        {
            int[] draws = Enumerable.Range(0, 300).Select(i => SharewareLock.NextRandomInt()).ToArray();
            Assert.All(draws, draw => Assert.True(draw >= 0));
            // Among 300 draws, at least two must differ, so a generator stuck on one constant
            // fails.
            Assert.True(draws.Distinct().Count() > 1);
        }
    }
}
