/*
 * Removes a base directory from a FilePath plus one separator character, so "C:\a\b.txt" with base
 * "C:\a" gives "b.txt". A path outside the base throws ArgumentException.
 */
using System;
using System.IO;
using SyreTor.Commons;

namespace Tallerel.IO
{
    public static class FilePathExtensions
    {
        public static string GetRelativePath(this FilePath filePath, string basePath)
        {
            if (!filePath.Path.StartsWith(basePath))
            {
                throw new ArgumentException("filePath is not relative to basePath", nameof(basePath));
            }
            return filePath.Path.Substring(basePath.Length + 1);
        }
    }
}
