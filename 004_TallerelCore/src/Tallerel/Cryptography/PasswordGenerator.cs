/*
 * Thin wrappers over Password: new hashes default to salted SHA-256, and a null stored string
 * fails validation instead of throwing.
 */
namespace Tallerel.Cryptography
{
    public static class PasswordGenerator
    {
        public static Password GeneratePassword(string password, PasswordType type = PasswordType.Sha256SaltedAndHashed) => new Password(password, type);

        public static bool ValidatePassword(string storedPassword, string password) => storedPassword != null && new Password(storedPassword).Validate(password);
    }
}
