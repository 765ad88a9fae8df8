using System.Collections.Generic;
using System.IO;
using System.Text;

namespace System
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the rest of the stream as text (UTF-8 unless a byte-order mark says otherwise);
        /// with <paramref name="closeStream"/> the stream is closed afterwards.
        /// </summary>
        public static string ReadAllText(this Stream stream, bool closeStream = false)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            try
            {
                // leaveOpen stops the reader's disposal from closing the stream, so closeStream
                // alone decides. A byte-order mark overrides UTF-8.
                using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true))
                {
                    return reader.ReadToEnd();
                }
            }
            finally
            {
                if (closeStream) stream.Dispose();
            }
        }

        /// <summary>The remaining lines of the reader, read as they are enumerated.</summary>
        public static IEnumerable<string> ReadAllLines(this TextReader reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            // Splitting out the iterator makes the null check throw at the call rather than on
            // first enumeration.
            return ReadLines(reader);
        }

        private static IEnumerable<string> ReadLines(TextReader reader)
        {
            string line;
            // The reader is never disposed here. The caller keeps ownership of it.
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }
    }
}
