/*
 * Wraps a DateTime and converts it to and from the hex form of its UTC FILETIME value, as used
 * inside GlobalObjectId strings. Parse turns the hex into bytes, reads them with BitConverter as a
 * 64-bit integer and converts that from UTC FILETIME. ToHexString reverses these steps, and the
 * implicit conversion lets a FileTime be used wherever a DateTime is expected.
 */
using System;
using Tallerel.Utils;

namespace CalteRo.Internal
{
  /// <summary>
  /// Wraps DateTime in the number of 100 nanosecond since 12:00 midnight January 1, 1601
  /// </summary>
  internal class FileTime
  {
    public DateTime Value { get; private set; }

    public FileTime(DateTime value)
    {
      Value = value;
    }

    public static implicit operator DateTime(FileTime fileTime)
    {
      return fileTime.Value;
    }

    public static FileTime Parse(string filetime)
    {
      if (filetime is null)
      {
        throw new ArgumentNullException(nameof(filetime));
      }

      return new FileTime(DateTime.FromFileTimeUtc(BitConverter.ToInt64(ByteUtils.ConvertHexToBytes(filetime), 0)));
    }

    public string ToHexString()
    {
      // The eight BitConverter bytes are written as the first four followed by the last four, the
      // same byte order that Parse reads back.
      var bytes = BitConverter.GetBytes(Value.ToFileTimeUtc());

      var  lowOrderBytes = new byte[4];
      var  highOrderbytes = new byte[4];

      Array.Copy(bytes, lowOrderBytes, 4);
      Array.Copy(bytes, 4, highOrderbytes, 0, 4);

      return ByteUtils.ConvertBytesToHex(lowOrderBytes) + ByteUtils.ConvertBytesToHex(highOrderbytes);
    }
  }
}
