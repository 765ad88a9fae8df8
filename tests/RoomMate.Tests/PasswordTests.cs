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
            Assert.False(new Password(stored).Validate("S3cret!"));
        }

        [Fact]
        public void SaltedPasswordsDifferForTheSamePassword()
        {
            Assert.NotEqual(new Password("same", PasswordType.Sha256SaltedAndHashed).StoredPassword, new Password("same", PasswordType.Sha256SaltedAndHashed).StoredPassword);
        }

        [Fact]
        public void GeneratedPasswordIsReturnedInPlainAndValidates()
        {
            var password = new Password(PasswordType.SHA512);

            Assert.Equal(10, password.OriginalPassword.Length);
            Assert.True(new Password(password.StoredPassword).Validate(password.OriginalPassword));
        }

        [Fact]
        public void UnknownStoredFormatNeverValidates()
        {
            Assert.False(PasswordGenerator.ValidatePassword("plain-text", "plain-text"));
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            var encrypted = TallerelEncryption.Encrypt("smtp-password");

            Assert.NotEqual("smtp-password", encrypted);
            Assert.Equal("smtp-password", TallerelEncryption.Decrypt(encrypted));
        }
    }
}
