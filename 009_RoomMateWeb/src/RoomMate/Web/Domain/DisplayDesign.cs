/*
 * Carries the rendered parts of a display design and a checksum field. ComputeContentsChecksum
 * returns a CRC32 over the parts but does not store it in Checksum.
 */
using Tallerel.Cryptography;

using System.Collections.Generic;
using System.Text;

namespace RoomMate.Web.Domain
{
    public class DisplayDesign
    {
        public string BaseCss { get; set; }
        public string HeaderContent { get; set; }
        public string BodyContent { get; set; }
        public string ScreenBinding { get; set; }
        public string Checksum { get; set; }

        public string ComputeContentsChecksum()
        {
            // Parts are concatenated as UTF-8 bytes with no separators, and null or empty parts
            // are skipped. So BaseCss "ab" with HeaderContent "c" hashes the same as "a" with
            // "bc".
            var contents = new List<byte>();

            if (!string.IsNullOrEmpty(BaseCss))
                contents.AddRange(Encoding.UTF8.GetBytes(BaseCss));
            if (!string.IsNullOrEmpty(HeaderContent))
                contents.AddRange(Encoding.UTF8.GetBytes(HeaderContent));
            if (!string.IsNullOrEmpty(BodyContent))
                contents.AddRange(Encoding.UTF8.GetBytes(BodyContent));
            if (!string.IsNullOrEmpty(ScreenBinding))
                contents.AddRange(Encoding.UTF8.GetBytes(ScreenBinding));

            return Hash.ComputeCrc32Hash(contents.ToArray());
        }
    }
}
