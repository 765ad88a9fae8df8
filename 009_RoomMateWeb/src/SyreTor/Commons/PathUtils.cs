using System;
using System.Linq;

namespace SyreTor.Commons
{
    public static class PathUtils
    {
        /// <summary>
        /// Together with control characters these are rejected. '\\' and '/' are allowed as folder
        /// separators.
        /// </summary>
        private static readonly char[] IllegalFileNameCharacters = { '"', '<', '>', '|', ':', '*', '?' };

        /// <summary>A relative file path as the path part of a URL: '/' between the parts, each part escaped.</summary>
        public static string FilePathToFileUrl(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return filePath;

            // Both '\\' and '/' separate parts. Each part is escaped on its own, e.g. "a
            // b\\c#.png" becomes "a%20b/c%23.png".
            return string.Join("/", filePath.Replace('\\', '/').Split('/').Select(Uri.EscapeDataString));
        }

        /// <summary>
        /// Whether the text can name a file (possibly with folders before it) on any system the program runs on: not empty,
        /// no control characters and none of <c>" &lt; &gt; | : * ?</c> (so URLs with a scheme or a query are no file names).
        /// </summary>
        public static bool IsLegalFileName(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName)
                   && fileName.All(c => c >= ' ')
                   && fileName.IndexOfAny(IllegalFileNameCharacters) < 0;
        }
    }
}
