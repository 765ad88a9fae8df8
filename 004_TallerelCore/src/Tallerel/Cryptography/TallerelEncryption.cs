/*
 * Reversible AES encryption of strings with one fixed key, derived once in the static constructor.
 * The ciphertext carries its own random IV, so Encrypt and Decrypt share no state beyond that key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Tallerel.Cryptography
{
    public static class TallerelEncryption
    {
        private static readonly byte[] Key;

        static TallerelEncryption()
        {
            // SHA-256 gives 32 bytes, so this key sets AES to 256 bits, and the same text yields
            // the same key in every process.
            using (var sha256 = SHA256.Create())
                Key = sha256.ComputeHash(Encoding.UTF8.GetBytes("Tallerel.Cryptography.TallerelEncryption"));
        }

        public static string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                aes.Key = Key;
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                // The CryptoStream must be disposed before ToArray so the final padded block
                // reaches output; e.g. 3 UTF-8 bytes pad to 16, which gives 32 bytes with the IV.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(value);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var data = Convert.FromBase64String(value);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                // The first 16 bytes are the IV that Encrypt wrote ahead of the ciphertext.
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
