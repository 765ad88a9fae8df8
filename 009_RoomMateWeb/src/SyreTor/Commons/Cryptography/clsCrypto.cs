using System.Security.Cryptography;
using System.Text;

namespace SyreTor.Commons.Cryptography
{
    // the name is the one the callers use
    public static class clsCrypto
    {
        /// <summary>The SHA-256 hash of the text's UTF-8 bytes, as lower-case hex (what the display pages compare a typed PIN with).</summary>
        public static string sha256encrypt(string phrase)
        {
            using (var sha256 = SHA256.Create())
            {
                // Null is hashed as empty text. The result is always 64 lower-case hex characters,
                // so compared values must use the same case.
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(phrase ?? string.Empty));
                var result = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    result.Append(b.ToString("x2"));
                return result.ToString();
            }
        }
    }
}
