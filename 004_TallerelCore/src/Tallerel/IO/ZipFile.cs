/*
 * Collects files with their archive entry names and writes them as a new zip only when Save runs,
 * so the files must still exist at that point.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Tallerel.IO
{
    public class ZipFile
    {
        private readonly List<KeyValuePair<string, FilePath>> _entries = new List<KeyValuePair<string, FilePath>>();

        public void AddFile(FilePath file, string directoryPathInArchive = "")
        {
            var directory = (directoryPathInArchive ?? "").Replace('\\', '/').Trim('/');
            _entries.Add(new KeyValuePair<string, FilePath>(directory.Length == 0 ? file.FileName : directory + "/" + file.FileName, file));
        }

        public void Save(Stream stream)
        {
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var entry in _entries)
                    archive.CreateEntryFromFile(entry.Value.Path, entry.Key);
            }
        }

        public void Save(FilePath zipFile)
        {
            using (var stream = zipFile.OpenWrite(true))
                Save(stream);
        }

        public void Extract(string zipFilePath, string targetFolder) => System.IO.Compression.ZipFile.ExtractToDirectory(zipFilePath, targetFolder);
    }
}
