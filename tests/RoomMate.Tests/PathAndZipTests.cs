/*
 * Tests Tallerel.IO's folder, file and zip helpers under a fresh temporary root: packing and
 * extracting archives, the relative backup zip that skips missing paths, recursive copying, and
 * whether OpenWrite may overwrite a file.
 */
using System;
using System.IO;
using System.Linq;
using Tallerel.IO;
using Xunit;

namespace RoomMate.Tests
{
    public class PathAndZipTests : IDisposable
    {
        private readonly DirectoryPath _root = new DirectoryPath(Path.Combine(Path.GetTempPath(), "PathAndZipTests-" + Guid.NewGuid()));

        /// <summary>
        /// The root is created in the constructor, and each test works in it.
        /// </summary>
        public PathAndZipTests() => _root.Create();

        public void Dispose() => _root.Delete();

        [Fact]
        public void ArchivesKeepFilesUnderTheirFoldersAndLeaveOutMissingPaths()
        {
            var source = _root.Combine("source");
            // The source folder was never created, so WriteAllText must create the missing folders
            // itself.
            source.GetFile("a.txt").WriteAllText("first");
            source.GetFile(Path.Combine("sub", "b.txt")).WriteAllText("second");
            var zip = new ZipFile();
            zip.AddFile(source.GetFile("a.txt"));
            // The second argument is the folder inside the archive, which extraction turns back
            // into target/sub.
            zip.AddFile(source.GetFile(Path.Combine("sub", "b.txt")), "sub");
            zip.Save(_root.GetFile("archive.zip"));

            new ZipFile().Extract(_root.GetFile("archive.zip"), _root.Combine("target"));

            Assert.Equal("first", _root.Combine("target").GetFile("a.txt").ReadAllText());
            Assert.Equal("second", _root.Combine("target", "sub").GetFile("b.txt").ReadAllText());

            // as the legacy migration backs a folder up: relative to the folder, what is not there left out
            var backup = _root.GetFile("backup.zip");
            // Paths are stored relative to the first argument; a folder adds every file under it,
            // and a path that does not exist is skipped without an error.
            ZipFileHelper.CreateZip(_root, backup, new[] { source.GetFile("a.txt").Path, _root.Combine("target").Path, _root.Combine("missing").Path });
            using (var archive = System.IO.Compression.ZipFile.OpenRead(backup))
                Assert.Equal(new[] { "source/a.txt", "target/a.txt", "target/sub/b.txt" }, archive.Entries.Select(x => x.FullName).OrderBy(x => x));
        }

        [Fact]
        public void CopyToCopiesSubfoldersAndOpenWriteOverwritesOnlyWhenAsked()
        {
            _root.Combine("from", "inner").GetFile("c.txt").WriteAllText("deep");

            // CopyTo copies subfolders as well as files.
            _root.Combine("from").CopyTo(_root.Combine("to"));

            Assert.Equal("deep", _root.Combine("to", "inner").GetFile("c.txt").ReadAllText());
            Assert.Equal(new[] { "inner" }, _root.Combine("to").GetDirectories().Select(x => x.Name));

            var file = _root.GetFile("existing.txt");
            file.WriteAllText("old");
            // Without overwrite, opening an existing file for writing throws IOException.
            Assert.Throws<IOException>(() => file.OpenWrite().Dispose());
            file.OpenWrite(overwrite: true).Dispose();
            // With overwrite, the old contents are cut off, so the file is empty after disposing
            // the stream unwritten.
            Assert.Equal("", file.ReadAllText());
        }
    }
}
