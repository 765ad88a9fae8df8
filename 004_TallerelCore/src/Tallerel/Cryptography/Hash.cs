/*
 * CRC-32 of the bytes, written as exactly eight zero-padded lower-case hex digits.
 */
using Force.Crc32;

namespace Tallerel.Cryptography
{
    public static class Hash
    {
        public static string ComputeCrc32Hash(byte[] data) => Crc32Algorithm.Compute(data).ToString("x8");
    }
}
