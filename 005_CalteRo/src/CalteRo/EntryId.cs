/*
 * Splits a 46- or 70-byte binary entry identifier into hex-string fields and rebuilds its hex text
 * through Value. Parse chooses the layout from the length alone: 46 bytes hold only an item source
 * key, and 70 bytes hold a parent key followed by an item key. Value writes the bytes that Parse
 * skips back as zeros, so a re-serialised id keeps its length but not those bytes.
 */
using System;
using Tallerel.Utils;

namespace CalteRo {
    public class EntryId {

        /// <summary>
        ///   Determines whether current EntryId has no parent
        /// </summary>
        /// <value><c>true</c> if topmost EntryId; otherwise, <c>false</c>.</value>
        public bool IsTopLevel => string.IsNullOrEmpty(HexParentSourceKey);

        public string HexMuid { get; private set; }
        public string HexObjectType { get; private set; }

        /// <summary>
        /// Compares HexObjectType against fixed uppercase hex strings. Any value not listed falls
        /// back to PrivateFolder, the same result as "0100".
        /// </summary>
        public StoreObjectType ObjecType {
            get {
                switch (HexObjectType) {
                    case "0100":
                        return StoreObjectType.PrivateFolder;
                    case "0300":
                        return StoreObjectType.PublicFolder;
                    case "0500":
                        return StoreObjectType.MappedPublicFolder;
                    case "0700":
                        return StoreObjectType.PrivateMessage;
                    case "0900":
                        return StoreObjectType.PublicMessage;
                    case "0B00":
                        return StoreObjectType.MappedPublicMessage;
                    case "0C00":
                        return StoreObjectType.PublicNewsgroupFolder;
                    default:
                        return StoreObjectType.PrivateFolder;
                }
            }
        }

        /// <summary>
        /// This key is empty for a 46-byte id, and IsTopLevel and Value both depend on that
        /// emptiness.
        /// </summary>
        public string HexParentSourceKey { get; private set; }
        public string HexItemSourceKey { get; private set; }

        /// <summary>
        /// String representation of EntryId
        /// </summary>
        public string Value => IsTopLevel
                                   ? "00000000" + HexMuid + HexObjectType + HexItemSourceKey + "0000"
                                   : "00000000" + HexMuid + HexObjectType + HexParentSourceKey + "0000" + HexItemSourceKey + "0000";


        /// <summary>
        /// Reads fixed offsets. Bytes 0-3 are skipped, 4 up to 20 is the MUID, 20-21 is the type,
        /// and a 22-byte key starts at 22. In the 70-byte form the item key starts at 46, two bytes
        /// after the parent key ends at 44, and the last two bytes are ignored.
        /// </summary>
        public static EntryId Parse(byte[] bytes) {
            if (bytes == null) {
                throw new ArgumentNullException("bytes");
            }

            // Every other length, including an empty array, is rejected before slicing, so the
            // offsets below stay in range.
            if (bytes.Length != 46 && bytes.Length != 70) {
                throw new FormatException(bytes.ConvertBytesToHex() + " is not a valid EntryId");
            }

            bool isTopLevel = bytes.Length == 46;
            const int startIndexParentSourceKey = 22;
            byte[] parentSourceKeyBytes = isTopLevel ? new byte[0] : bytes.Slice(startIndexParentSourceKey, startIndexParentSourceKey + 22);
            byte[] sourceKeyBytes = isTopLevel ? bytes.Slice(startIndexParentSourceKey, startIndexParentSourceKey + 22) : bytes.Slice(startIndexParentSourceKey + 24, startIndexParentSourceKey + 46);
            const int startIndexHexMuid = 4;
            const int startIndexHexObjectType = 20;
            EntryId entryId = new EntryId {
                                              HexMuid = bytes.Slice(startIndexHexMuid, startIndexHexObjectType).ConvertBytesToHex(),
                                              HexObjectType = bytes.Slice(startIndexHexObjectType, startIndexHexObjectType+2).ConvertBytesToHex(),
                                              HexParentSourceKey = parentSourceKeyBytes.ConvertBytesToHex(),
                                              HexItemSourceKey = sourceKeyBytes.ConvertBytesToHex()
                                          };
            return entryId;
        }


        /// <summary>
        /// Leaves the length checks to the byte overload, so Parse(entryId.Value) hands it a 46- or
        /// 70-byte array again.
        /// </summary>
        public static EntryId Parse(string hexEntryId) {
            byte[] bytesEntryId = hexEntryId.ConvertHexToBytes();
            return Parse(bytesEntryId);
        }
    
        public enum StoreObjectType {
            PrivateFolder = 0,
            PublicFolder = 1,
            MappedPublicFolder = 2,
            PrivateMessage = 3,
            PublicMessage = 4,
            MappedPublicMessage = 5,
            PublicNewsgroupFolder = 6
        }
    }
}
