/*
 * Converts between an EWS item or folder id (Base64 text) and its parts: a mailbox GUID string, an
 * optional occurrence time and an EntryId. ToString always writes the fixed-width form, marked by
 * a first byte of 0. Parse also accepts a packed form, marked by 1, whose GUID and entry id it
 * expands through ParseMailboxGuid and DecodeEntryId. For an occurrence, the entry id is shifted
 * one byte in ToString and restored by CreatePaddedEntryId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Utils;

namespace CalteRo {
    public class EwsId {
        public string MailboxGuid { get; private set; }
        public DateTime? OccurrenceId { get; private set; }
        public EntryId EntryId { get; private set; }

        private EwsId() {
        }

        /// <summary>
        /// ToString writes the GUID string as UTF-8 with no length prefix. Parse reads exactly 36
        /// bytes back, so only a 36-byte GUID string round-trips.
        /// </summary>
        public EwsId(string mailboxGuid, EntryId entryId, DateTime? occurrenceId = null) {
            if (mailboxGuid == null) {
                    throw new ArgumentNullException("mailboxGuid");
                }

            if (entryId == null) {
                    throw new ArgumentNullException("entryId");
                }

            MailboxGuid = mailboxGuid;
            EntryId = entryId;
            OccurrenceId = occurrenceId;
        }


        public override string ToString() {
            var bytes = new List<byte>();
            bytes.Add(0x00);
            bytes.Add(0x03);
            bytes.Add(0x24);
            bytes.Add(0x00);
            bytes.AddRange(Encoding.UTF8.GetBytes(MailboxGuid));
            bytes.Add(OccurrenceId == null ? (byte) 0x00 : (byte) 0x01);
            // The marker equals the entry id's byte length: 0x2E is 46 for a top-level id and 0x46
            // is 70 otherwise. Parse reads it back as entryIdSize.
            byte marker = (EntryId.IsTopLevel) ? (byte) 0x2E : (byte) 0x46;
            byte[] entryIdBytes;
            if (OccurrenceId != null) {
                bytes.Add(0x51);
                bytes.Add(0x00);
                bytes.Add(0x08);
                byte[] occurrenceIdBytes = BitConverter.GetBytes(OccurrenceId.Value.Ticks);
                // Reversing BitConverter's order lets ParseOccurrenceId reverse the same eight
                // bytes back into ticks.
                Array.Reverse(occurrenceIdBytes);
                bytes.AddRange(occurrenceIdBytes);
                bytes.Add(marker);
            }
            else {
                bytes.Add(marker);
            }
            bytes.Add(0x00);
            entryIdBytes = EntryId.Value.ConvertHexToBytes();
            // Value always starts with a zero byte, so dropping that byte and appending 0x10 keeps
            // the length. CreatePaddedEntryId undoes this by ignoring the last byte and
            // left-padding with a zero.
            if (OccurrenceId != null)
            {
                //special case: modified padding
                byte[] tempBytes = new byte[entryIdBytes.Length];
                Array.Copy(entryIdBytes, 1, tempBytes, 0, entryIdBytes.Length - 1);
                tempBytes[entryIdBytes.Length - 1] = 0x10;
                entryIdBytes =  tempBytes;
            }
            bytes.AddRange(entryIdBytes);
            return Convert.ToBase64String(bytes.ToArray());
        }

        public static EwsId Parse(ItemId itemId) {
            if (itemId == null) {
                throw new ArgumentNullException("itemId");
            }

            return Parse(itemId.UniqueId);
        }

        /// <summary>
        /// Any parse failure is logged and returned as false, but a null itemId still throws.
        /// </summary>
        public static bool TryParse(ItemId itemId, out EwsId ewsId) {
            if (itemId == null) {
                throw new ArgumentNullException("itemId");
            }

            try {
                ewsId = Parse(itemId);
                return true;
            }
            catch (Exception ex) {
                Log.Error(UncategorizedLogEvents.Uncategorized_104, "Error parsing ItemId: " + itemId.UniqueId, ex);
                ewsId = null;
                return false;
            }
        }

        public static EwsId Parse(FolderId folderId) {
            if (folderId == null) {
                throw new ArgumentNullException("folderId");
            }

            return Parse(folderId.UniqueId);
        }

        private static EwsId Parse(string ewsId) {
            if (ewsId == null) {
                throw new ArgumentNullException("ewsId");
            }

            byte[] decodedBytes = Convert.FromBase64String(ewsId);
            return Parse(decodedBytes);
        }

        internal static EwsId Parse(byte[] bytes) {
            if (bytes == null) {
                throw new ArgumentNullException("bytes");
            }

            if ((bytes[0] != 0 && bytes[0] != 1) || bytes[1] != 3 || bytes[2] != 36 || bytes[3] != 0) {
                throw new FormatException(Convert.ToBase64String(bytes) + " is not a valid EwsId");
            }

            int indexMailboxGuid;
            string mailboxGuid = ParseMailboxGuid(bytes, out indexMailboxGuid);

            // In form 0 without an occurrence, bytes 4-39 are the GUID, 40 is the flag, 41 is the
            // marker (46 or 70) and 42 is a zero, so the entry id starts at 43.
            byte dataSize = bytes[indexMailboxGuid];
            int entryIdSize = dataSize;
            int indexMarker = indexMailboxGuid + 2;
            DateTime? occurrenceId = null;
            //if the next header is 51 then this is an occurrence
            if (dataSize == 81) {
                int tempIndexMarker = indexMarker;
                occurrenceId = ParseOccurrenceId(bytes, tempIndexMarker);
                tempIndexMarker = tempIndexMarker + 9;
                entryIdSize = bytes[tempIndexMarker];
                tempIndexMarker = tempIndexMarker + 2;
                indexMarker = tempIndexMarker;
            }

            byte[] entryIdBytes;
            if (occurrenceId == null) {
                entryIdBytes = bytes[0] == 0 ? bytes.Slice(indexMarker, bytes.Length) : DecodeEntryId(bytes.Slice(indexMarker, bytes.Length), entryIdSize);
            }
            else {
                // Ending at bytes.Length - 1 leaves out the trailing 0x10 that ToString appended.
                entryIdBytes = CreatePaddedEntryId(bytes, entryIdSize, indexMarker, bytes.Length - 1);
            }

            return new EwsId {MailboxGuid = mailboxGuid, OccurrenceId = occurrenceId, EntryId = EntryId.Parse(entryIdBytes)};
        }

        /// <summary>
        /// Copies the packed bytes into a buffer of the declared size from offset 2, without their
        /// last two bytes. One pass from index 4 then edits zero runs in place: some zeros are
        /// removed with ShiftLeft, a 0x01 after two zeros that follow a nonzero byte becomes zero,
        /// and a 0x02 after two zeros is widened with ShiftRight.
        /// </summary>
        private static byte[] DecodeEntryId(byte[] encodedEntryId, int entryIdSize) {
            byte[] tempBytes = new byte[entryIdSize];
            Array.Copy(encodedEntryId, 0, tempBytes, 2, encodedEntryId.Length - 2);
            tempBytes[3] = 0x00;

            for (int i = 4; i < tempBytes.Length; i++) {
                byte b = tempBytes[i];
                if (b == 0x00) {
                    if (tempBytes[i - 1] != 0x00 && tempBytes[i - 1] == tempBytes[i - 2]) {
                        ShiftLeft(tempBytes, i, tempBytes.Length - 1);
                    }
                    else {
                        if ((i < tempBytes.Length - 3) && tempBytes[i + 1] == 0x00 && tempBytes[i + 2] == 0x00) {
                            if (tempBytes[i + 3] != 0x00) {
                                ShiftLeft(tempBytes, i, tempBytes.Length - 1);
                                i++;
                            }
                            else {
                                i = i + 3;
                            }
                        }
                    }
                }
                else {
                    if (b == 0x01 && tempBytes[i - 1] == 0x00 && tempBytes[i - 2] == 0x00 && tempBytes[i - 3] != 0x00) {
                        tempBytes[i] = 0x00;
                    }
                    else {
                        if (b == 0x02 && tempBytes[i - 2] == 0x00 && tempBytes[i - 1] == 0x00) // Add Padding
                            ShiftRight(tempBytes, i, i + 3);
                    }
                }
            }

            return tempBytes;
        }

        /// <summary>
        /// Copies the range from start up to, but not including, end into the tail of a zeroed
        /// buffer. For example, size 46 with 45 copied bytes fills indices 1-45 and leaves index 0
        /// zero.
        /// </summary>
        private static byte[] CreatePaddedEntryId(byte[] bytes, int entryIdSize, int indexEntryIdStart, int indexEntryIdEnd) {
            byte[] tempBytes = new byte[entryIdSize];
            int dataSize = indexEntryIdEnd - indexEntryIdStart;
            int indexTempStart = entryIdSize - dataSize;
            Array.Copy(bytes, indexEntryIdStart, tempBytes, indexTempStart, dataSize);
            return tempBytes;
        }

        /// <summary>
        /// Form 0 reads 36 fixed bytes and returns index 41. Form 1 treats a byte above ',' as a
        /// literal, treats a byte from 1 to ',' as that many extra copies of the previous byte, and
        /// ignores zeros; for example, 'a', 2, 'b' gives "aaab". Once 36 characters exist, the size
        /// index is two past the current byte, or one more if that byte is zero.
        /// </summary>
        private static string ParseMailboxGuid(byte[] bytes, out int dataSizeIndex) {
            dataSizeIndex = 0;
            byte[] value;
            if (bytes[0] == 0) {
                value = bytes.Slice(4, 40);
                dataSizeIndex = 41;
            }
            else {
                var nonMergedBytes = new List<byte>();
                for (int i = 4; i < bytes.Length; i++) {
                    byte b = bytes[i];
                    if (b > ',')
                        nonMergedBytes.Add(b);
                    else if (b > 0x00)
                        nonMergedBytes.AddRange(Enumerable.Range(1, b).Select(x => bytes[i - 1]));

                    if (nonMergedBytes.Count == 36) {
                        dataSizeIndex = i + 2;
                        if (bytes[dataSizeIndex] == 0x00 ) {
                            dataSizeIndex++;
                        }
                        break;
                    }
                }

                // dataSizeIndex stays 0 when 36 characters are never reached.
                if (dataSizeIndex == 0 || dataSizeIndex >= bytes.Length) {
                    throw new FormatException(Convert.ToBase64String(bytes) + " is not a valid EwsId");
                }

                value = nonMergedBytes.ToArray();
            }

            return Encoding.ASCII.GetString(value);
        }

        private static DateTime ParseOccurrenceId(byte[] bytes, int currentIndex) {
            byte dataSize = bytes[currentIndex];
            currentIndex++;
            // Only an eight-byte tick value is accepted, and the result is read as UTC.
            if (dataSize != 0x08) {
                throw new NotSupportedException("This is probably a yet unsupported EwsId format: "+Convert.ToBase64String(bytes));
            }

            byte[] dateBytes = bytes.Slice(currentIndex, currentIndex + dataSize);
            Array.Reverse(dateBytes);
            return new DateTime(BitConverter.ToInt64(dateBytes, 0), DateTimeKind.Utc);
        }

        /// <summary>
        /// Removes arr[indexStart] by moving later bytes one place left and zeroing arr[indexEnd].
        /// The array length does not change.
        /// </summary>
        private static void ShiftLeft(byte[] arr, int indexStart, int indexEnd) {
            for (int j = indexStart; j < indexEnd; j++) {
                arr[j] = arr[j + 1];
            }
            arr[indexEnd] = 0x00;
        }

        /// <summary>
        /// Zeroes arr[indexStart] and then moves bytes one place right up to indexEnd, so
        /// indexStart and indexStart+1 both end up zero and the old arr[indexEnd] is lost.
        /// </summary>
        private static void ShiftRight(byte[] arr, int indexStart, int indexEnd) {
            arr[indexStart] = 0x00;
            for (int k = indexEnd; k > indexStart; k--) {
                arr[k] = arr[k - 1];
            }
        }
    }
}
