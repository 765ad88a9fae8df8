/*
 * Tests that a password stored in each supported format validates only the exact password, and
 * that a stored value in no known format never validates.
 */
using Tallerel.Cryptography;
using Xunit;

namespace RoomMate.Tests
{
    public class PasswordTests
    {
        [Theory]
        [InlineData(PasswordType.SHA512)]
        [InlineData(PasswordType.ECPassword)]
        [InlineData(PasswordType.Sha256SaltedAndHashed)]
        public void StoredPasswordValidatesOnlyTheRightPassword(PasswordType type)
        {
            var stored = PasswordGenerator.GeneratePassword("s3cret!", type).StoredPassword;

            Assert.True(PasswordGenerator.ValidatePassword(stored, "s3cret!"));
            // The wrong password differs only in the case of its first letter, so the check is
            // case-sensitive.
            Assert.False(new Password(stored).Validate("S3cret!"));
        }

        [Fact]
        public void UnknownStoredFormatNeverValidates()
        {
            // Even a value equal to the password it is tested against fails when it is not a known
            // stored format.
            Assert.False(PasswordGenerator.ValidatePassword("plain-text", "plain-text"));
        }
    }
}
