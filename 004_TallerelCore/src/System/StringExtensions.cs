using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Trims the value without failing on <c>null</c>. With <paramref name="trimToNull"/> a value that is null,
        /// empty or only white space gives <c>null</c>; without it, such a value gives an empty string.
        /// </summary>
        public static string SafeTrim(this string value, bool trimToNull = true)
        {
            var trimmed = value?.Trim() ?? string.Empty;
            // For example, "  " gives null by default and "" when trimToNull is false. " a " gives
            // "a" either way.
            return trimmed.Length == 0 && trimToNull ? null : trimmed;
        }

        /// <summary>The MD5 hash of the value's UTF-8 bytes as 32 lower-case hex digits.</summary>
        public static string ToMd5Hash(this string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value));
                var result = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    // x2 pads each byte to two lower-case digits, so the 16 hash bytes always give
                    // 32 characters.
                    result.Append(b.ToString("x2"));
                }

                return result.ToString();
            }
        }

        /// <summary>A readable stream, positioned at its start, holding the value in <paramref name="encoding"/> (UTF-8 by default).</summary>
        public static Stream ToStream(this string value, Encoding encoding = null)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // The bytes carry no byte-order mark. The stream is read-only, and its length is the
            // encoded byte count.
            return new MemoryStream((encoding ?? Encoding.UTF8).GetBytes(value), false);
        }
    }
}
