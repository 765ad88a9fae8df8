using System;
using System.Globalization;
using System.Text;

namespace Tallerel.Utils
{
    /// <summary>Bytes as hex text (upper-case, as Exchange writes ids) and integers as bytes.</summary>
    public static class ByteUtils
    {
        /// <summary>
        /// Null is rejected here as well as in the overload, so the exception names this method's
        /// argument.
        /// </summary>
        public static string ConvertBytesToHex(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            return ConvertBytesToHex(bytes, 0, bytes.Length);
        }

        /// <summary>Two hex digits for each of the <paramref name="count"/> bytes from <paramref name="start"/>.</summary>
        public static string ConvertBytesToHex(byte[] bytes, int start, int count)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            // A count of zero gives an empty string, and then start may equal bytes.Length.
            if (start < 0 || count < 0 || start + count > bytes.Length) throw new ArgumentOutOfRangeException(nameof(count));

            var hex = new StringBuilder(count * 2);
            for (var i = start; i < start + count; i++)
            {
                // "X2" pads each byte to two digits (0x0A gives "0A", not "A"), so every byte has
                // the same width and ConvertHexToBytes can read the text back in pairs.
                hex.Append(bytes[i].ToString("X2", CultureInfo.InvariantCulture));
            }

            return hex.ToString();
        }

        /// <summary>The bytes of hex text (either case); the text must have an even number of hex digits.</summary>
        public static byte[] ConvertHexToBytes(string hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));
            // Odd lengths are rejected because the text is read two digits at a time; empty text
            // gives an empty array.
            if (hex.Length % 2 != 0) throw new FormatException("Hex text must have an even number of digits.");

            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                // The first digit of each pair is the high nibble: "1F" gives 0x10 | 0x0F = 31.
                bytes[i] = (byte)((HexDigit(hex[2 * i]) << 4) | HexDigit(hex[2 * i + 1]));
            }

            return bytes;
        }

        /// <summary>The 32-bit integer stored little-endian at <paramref name="offset"/>.</summary>
        public static int GetLittleEndianIntegerFromByteArray(byte[] bytes, int offset)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            if (offset < 0 || offset + 4 > bytes.Length) throw new ArgumentOutOfRangeException(nameof(offset));
            // The lowest byte comes first: {0x01, 0x02, 0x00, 0x00} gives 0x0201 = 513. A fourth
            // byte of 0x80 or more sets the sign bit, so the result is negative.
            return bytes[offset] | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16) | (bytes[offset + 3] << 24);
        }

        /// <summary>The four bytes of <paramref name="value"/>, most significant first.</summary>
        public static byte[] GetBytesBigEndian(int value)
        {
            // The byte order is the reverse of GetLittleEndianIntegerFromByteArray: 513 gives {0,
            // 0, 2, 1}.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            throw new FormatException($"'{c}' is not a hex digit.");
        }
    }

    public static class ByteUtilsExtensions
    {
        public static string ConvertBytesToHex(this byte[] bytes) => ByteUtils.ConvertBytesToHex(bytes);

        public static byte[] ConvertHexToBytes(this string hex) => ByteUtils.ConvertHexToBytes(hex);

        /// <summary>A copy of the elements from <paramref name="start"/> up to, not including, <paramref name="end"/>.</summary>
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // End equal to start gives an empty array.
            if (start < 0 || end < start || end > source.Length) throw new ArgumentOutOfRangeException(nameof(end));

            var result = new T[end - start];
            Array.Copy(source, start, result, 0, result.Length);
            return result;
        }
    }
}
