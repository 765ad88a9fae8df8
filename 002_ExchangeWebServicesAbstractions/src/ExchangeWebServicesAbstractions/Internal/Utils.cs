/*
 * Small static helpers that recognise legacy Exchange distinguished names, hex-encode byte arrays,
 * and find non-public instance fields anywhere up a type's inheritance chain.
 */
namespace ExchangeWebServicesAbstractions.Internal
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    class Utils
    {
        /// <summary>
        /// Matches /o= followed by any /cn= segments and a final /cn= whose NAME group runs to a
        /// NUL. The pattern is unanchored and case-insensitive, so "/O=Org/cn=Recipients/cn=user"
        /// matches even inside a longer string.
        /// </summary>
        private static readonly Regex LegacyExchangeDistinguishedNameRegex =
            new Regex(
                "(?<ADDR>/o=.*?(/cn=[^/]*)*/cn=(?<NAME>[^\\u0000]*))",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static bool IsDistinguishedName(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            return LegacyExchangeDistinguishedNameRegex.IsMatch(value);
        }

        #region Strings
        /// <summary>
        /// Converts a byte array to a hexadecimal string
        /// </summary>
        public static string ConvertFromBytes(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                // Each byte becomes two lowercase hex digits, so { 0x0A, 0xFF } yields "0aff".
                builder.AppendFormat("{0:x2}", b);
            }
            return builder.ToString();
        }
        #endregion Strings

        public static FieldInfo GetField(Type targetType, string fieldName)
        {
            // The recursion searches one class at a time and stops at object with null, which is
            // how private fields declared on base classes are still found.
            if (targetType == typeof(object))
            {
                return null;
            }

            return
                targetType.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance) ??
                GetField(targetType.BaseType, fieldName);
        }
    }
}
