/*
 * Builds a new zip from a mix of files and directories, naming each entry by its path relative to
 * a base directory.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Tallerel.IO
{
    public static class ZipFileHelper
    {
        public static void CreateZip(string baseDirectory, string zipFilePath, IEnumerable<string> paths)
        {
            // The trailing separator makes the prefix test match whole folder names, so C:\base2\f
            // is not taken to lie under C:\base.
            var basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var archive = System.IO.Compression.ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                foreach (var path in paths)
                {
                    var files = Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories) : File.Exists(path) ? new[] { path } : new string[0];
                    foreach (var file in files)
                    {
                        var fullPath = Path.GetFullPath(file);
                        // Files outside the base keep only their file name, and a path that is
                        // neither a file nor a directory adds nothing.
                        var entryName = fullPath.StartsWith(basePath) ? fullPath.Substring(basePath.Length) : Path.GetFileName(fullPath);
                        archive.CreateEntryFromFile(fullPath, entryName.Replace('\\', '/'));
                    }
                }
            }
        }
    }
}
