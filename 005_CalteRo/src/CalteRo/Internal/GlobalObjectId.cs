/*
 * Parses and formats the hex form of a meeting global object id. Its layout is a fixed 16-byte
 * prefix, a 4-byte exception date, an 8-byte creation FILETIME, 8 reserved zero bytes, a 4-byte
 * data length and then the data. Parse checks the prefix, the reserved bytes and the length, then
 * reads the date, creation time and data. When the data starts with the vCal marker sequence,
 * Parse hands off to ParseAsVCalUid, which keeps only the bytes after the marker. ToHexString
 * writes the same layout back, and Uid returns either that hex string or, for vCal ids, the data
 * decoded as text.
 */
using System;
using System.Globalization;
using System.Text;
using Tallerel.Utils;

namespace CalteRo.Internal
{
  /// <summary>
  /// http://msdn.microsoft.com/en-us/library/ee160198.aspx
  /// </summary>
  internal class GlobalObjectId
  {
    private const string globalObjectIdByteArrayId = "040000008200E00074C5B7101A82E008";

    /// <summary>
    /// Eight zero hex digits that stand for 'no exception date' in both Parse and ToHexString.
    /// </summary>
    private const string cleanGlobalObjectIdReplacementTime = "00000000";

    /// <summary>
    /// Sixteen zero hex digits, matching the 8 reserved bytes that follow the creation time.
    /// </summary>
    private const string reservedSequence = "0000000000000000";

    private const string vCalUidSequence = "7643616C2D55696401000000"; // vCaL-Uid in hex with extended column info
    
    private GlobalObjectId()
    {
    }

    public GlobalObjectId(DateTime creationTime, byte[] data)
      : this(creationTime, null, data)
    {
    }

    public GlobalObjectId(DateTime creationTime, DateTime? exceptionReplaceTime, byte[] data)
    {
      this.CreationTime = creationTime;
      this.ExceptionReplaceTime = exceptionReplaceTime;
      this.Data = data;
    }

    /// <summary>
    /// CreationTime
    /// </summary>
    public DateTime CreationTime { get; private set; }

    /// <summary>
    /// For Exceptions it points to the initial Time.
    /// </summary>
    public DateTime? ExceptionReplaceTime { get; private set; }

    public byte[] Data { get; private set; }


    /// <summary>
    /// Set only by ParseAsVCalUid. In that case Data holds the bytes after the vCal marker, and
    /// CreationTime is left at its default.
    /// </summary>
    public bool IsVCalUid { get; private set; }

    public string Uid
    {
      get
      {
        if (!IsVCalUid)
        {
          return ToHexString();
        }
        else
        {
          // For vCal ids the last data byte is dropped before the rest is decoded with
          // Encoding.Default.
          return Encoding.Default.GetString(Data.Slice(0, Data.Length - 1));
        }
      }
    }

    public static GlobalObjectId Parse(string id)
    {
      if (id == null)
      {
        throw new ArgumentNullException(nameof(id));
      }

      // 80 hex digits cover the 40 header bytes, so a shorter string cannot even hold the data
      // length.
      if (id.Length < 80)
      {
        throw new FormatException("The supplied value is invalid and does not represent a GlobalObjectId.");
      }

      /* Parse fixed GlobalObjectIdByteArrayId */
      var arrayId = id.Substring(0, 32);
      if (arrayId != globalObjectIdByteArrayId)
      {
        throw new FormatException("A GlobalObjectId must start with '" + GlobalObjectId.globalObjectIdByteArrayId + "', but found: " + arrayId);
      }

      /* Parse fixed reserved sequence */
      if (id.Substring(56, 16) != GlobalObjectId.reservedSequence)
      {
        throw new FormatException("The supplied value is invalid and does not represent a GlobalObjectId.");
      }

      /* Parse DataLength */
      var dataLength = ByteUtils.GetLittleEndianIntegerFromByteArray(ByteUtils.ConvertHexToBytes(id.Substring(72, 8)), 0);
      // The total length must equal the header plus two hex digits per data byte. For example, a
      // data length of 16 requires exactly 112 characters.
      if (id.Length != 80 + dataLength * 2)
      {
        throw new FormatException($"The number of data bytes does not the match the expected number. Expected {dataLength} bytes, but found TODO");
      }
      // At least 12 data bytes are needed to hold the 24-digit vCal marker.
      if (id.Length >= 104 && id.Substring(80, 24) == vCalUidSequence)
      {
        return GlobalObjectId.ParseAsVCalUid(id, dataLength);
      }

      DateTime? exceptionReplaceTime = null;

      var cleanGlobalObjectId = id.Substring(32, 8);
      // A non-zero date takes the year from the first four hex digits, the month from the next two
      // and the day from the last two, as UTC midnight. An impossible month or day makes the
      // DateTime constructor throw.
      if (cleanGlobalObjectId != cleanGlobalObjectIdReplacementTime)
      {
        var year = int.Parse(cleanGlobalObjectId.Substring(0, 4), NumberStyles.HexNumber);
        var month = int.Parse(cleanGlobalObjectId.Substring(4, 2), NumberStyles.HexNumber);
        var day = int.Parse(cleanGlobalObjectId.Substring(6, 2), NumberStyles.HexNumber);

        exceptionReplaceTime = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
      }

      return new GlobalObjectId
      {
        CreationTime = FileTime.Parse(id.Substring(40, 16)),
        ExceptionReplaceTime = exceptionReplaceTime,
        Data = ByteUtils.ConvertHexToBytes(id.Substring(80, dataLength * 2))
      };
    }

    private static GlobalObjectId ParseAsVCalUid(string id, int dataLength)
    {
      // Given the length check in Parse, this is the data starting at index 80; the marker's 24
      // digits are then cut off.
      var cleanId = id.Substring(id.Length - dataLength * 2, dataLength * 2);
      cleanId = cleanId.Substring(vCalUidSequence.Length);

      return new GlobalObjectId
      {
        Data = ByteUtils.ConvertHexToBytes(cleanId),
        IsVCalUid = true
      };
    }

    /// <summary>
    /// Any exception from Parse, not just FormatException, results in false and a null value.
    /// </summary>
    public static bool TryParse(string id, out GlobalObjectId value)
    {
      try
      {
        value = Parse(id);
      }
      catch (Exception)
      {
        value = null;
      }

      return value != null;
    }

    public static bool IsValid(string id)
    {
      return TryParse(id, out _);
    }

    /// <summary>
    /// Keeps the creation time and data but drops the exception date. A vCal id also loses its vCal
    /// flag, so its copy formats with the standard layout.
    /// </summary>
    public GlobalObjectId ToCleanId()
    {
      return new GlobalObjectId(this.CreationTime, this.Data);
    }

    public static GlobalObjectId New()
    {
      var now = DateTime.UtcNow;
      // Sixteen random bytes from a new Guid become the data.
      var data = Guid.NewGuid().ToByteArray();
      return new GlobalObjectId(now, data);
    }

    public string ToHexString()
    {
      var id = new StringBuilder();

      id.Append(GlobalObjectId.globalObjectIdByteArrayId);

      if (this.IsVCalUid)
      {
        // vCal ids write a zero date and 16 zero bytes where the creation time and the reserved
        // bytes go, so their creation time is not stored.
        id.Append(cleanGlobalObjectIdReplacementTime);
        id.Append(reservedSequence);
        id.Append(reservedSequence);

        // The length field counts the 12 marker bytes plus the data, which matches what Parse
        // reads before it strips the marker. BitConverter writes the length in the platform's byte
        // order.
        id.Append(ByteUtils.ConvertBytesToHex(BitConverter.GetBytes(Data.Length + vCalUidSequence.Length / 2)));
        id.Append(vCalUidSequence);

        id.Append(ByteUtils.ConvertBytesToHex(Data));
      }
      else
      {
        if (ExceptionReplaceTime == null)
        {
          id.Append(cleanGlobalObjectIdReplacementTime);
        }
        else
        {
          // Takes bytes 2 to 3 of the big-endian year and byte 3 of the month and of the day. This
          // yields the 4, 2 and 2 hex digits that Parse reads back.
          id.Append(ByteUtils.ConvertBytesToHex(ByteUtils.GetBytesBigEndian(ExceptionReplaceTime.Value.Year), 2, 2));
          id.Append(ByteUtils.ConvertBytesToHex(ByteUtils.GetBytesBigEndian(ExceptionReplaceTime.Value.Month), 3, 1));
          id.Append(ByteUtils.ConvertBytesToHex(ByteUtils.GetBytesBigEndian(ExceptionReplaceTime.Value.Day), 3, 1));
        }

        // Same order as Parse: creation FILETIME, reserved zeros, data length, then the data.
        id.Append(new FileTime(CreationTime).ToHexString());
        id.Append(reservedSequence);
        id.Append(ByteUtils.ConvertBytesToHex(BitConverter.GetBytes(Data.Length)));
        id.Append(ByteUtils.ConvertBytesToHex(Data));
      }

      return id.ToString();
    }
  }
}
