/*
 * Creates, parses and checks stored password strings of the form Type$payload. Building from a
 * plain password computes the payload for the chosen PasswordType. Building from a stored string
 * recovers the type from the prefix and, for ECPassword, decrypts the original text. Validate
 * recomputes the payload from a candidate password and compares. Salted SHA-256 payloads hold
 * salt$hash, so the salt travels inside the stored string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Tallerel.Cryptography
{
    public class Password
    {
        private const char Separator = '$';
        private const string GeneratedPasswordCharacters = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public Password(string storedPassword)
        {
            StoredPassword = storedPassword ?? throw new ArgumentNullException(nameof(storedPassword));
            // A string with no '$', or whose prefix names no PasswordType, leaves Type null, and
            // Validate then returns false for every candidate.
            var parts = storedPassword.Split(Separator);
            if (parts.Length > 1 && Enum.TryParse(parts[0], out PasswordType type))
            {
                Type = type;
                if (type == PasswordType.ECPassword)
                    OriginalPassword = TallerelEncryption.Decrypt(parts[1]);
            }
        }

        public Password(string password, PasswordType type)
        {
            OriginalPassword = password ?? throw new ArgumentNullException(nameof(password));
            Type = type;
            // Salted SHA-256 gets a fresh 16-byte salt here, so two hashes of the same password
            // differ; SHA512 and ECPassword pass a null salt.
            StoredPassword = type + Separator.ToString() + Compute(type, password, type == PasswordType.Sha256SaltedAndHashed ? CreateSalt() : null);
        }

        public Password(PasswordType type) : this(GeneratePlainPassword(10), type)
        {
        }

        public PasswordType? Type { get; }

        public string StoredPassword { get; }

        public string OriginalPassword { get; }

        public bool Validate(string password)
        {
            if (password == null || Type == null)
                return false;

            // The payload is everything after the first '$'. For salted SHA-256 it is salt$hash,
            // and recomputing with the stored salt must reproduce that whole string.
            var payload = StoredPassword.Substring(StoredPassword.IndexOf(Separator) + 1);
            var salt = Type == PasswordType.Sha256SaltedAndHashed ? payload.Split(Separator)[0] : null;
            return Type == PasswordType.ECPassword ? OriginalPassword == password : Compute(Type.Value, password, salt) == payload;
        }

        private static string Compute(PasswordType type, string password, string salt)
        {
            switch (type)
            {
                case PasswordType.SHA512:
                    using (var sha512 = SHA512.Create())
                        return Convert.ToBase64String(sha512.ComputeHash(Encoding.UTF8.GetBytes(password)));
                case PasswordType.Sha256SaltedAndHashed:
                    using (var sha256 = SHA256.Create())
                        return salt + Separator + Convert.ToBase64String(sha256.ComputeHash(Convert.FromBase64String(salt).Concat(Encoding.UTF8.GetBytes(password)).ToArray()));
                default:
                    return TallerelEncryption.Encrypt(password);
            }
        }

        private static string CreateSalt() => Convert.ToBase64String(RandomBytes(16));

        /// <summary>
        /// Each random byte picks a character by its remainder over the 56-character set, e.g. byte
        /// 200 gives 200 % 56 = 32, the letter J.
        /// </summary>
        private static string GeneratePlainPassword(int length) => new string(RandomBytes(length).Select(b => GeneratedPasswordCharacters[b % GeneratedPasswordCharacters.Length]).ToArray());

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return bytes;
        }
    }
}
