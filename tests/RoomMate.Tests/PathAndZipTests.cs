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

        public PathAndZipTests() => _root.Create();

        public void Dispose() => _root.Delete();

        [Fact]
        public void ZipFileRoundTripKeepsContentsAndFolders()
        {
            var source = _root.Combine("source");
            source.GetFile("a.txt").WriteAllText("first");
            source.GetFile(Path.Combine("sub", "b.txt")).WriteAllText("second");
            var zip = new ZipFile();
            zip.AddFile(source.GetFile("a.txt"));
            zip.AddFile(source.GetFile(Path.Combine("sub", "b.txt")), "sub");
            zip.Save(_root.GetFile("archive.zip"));

            new ZipFile().Extract(_root.GetFile("archive.zip"), _root.Combine("target"));

            Assert.Equal("first", _root.Combine("target").GetFile("a.txt").ReadAllText());
            Assert.Equal("second", _root.Combine("target", "sub").GetFile("b.txt").ReadAllText());
        }

        [Fact]
        public void CopyToCopiesSubfolders()
        {
            _root.Combine("from", "inner").GetFile("c.txt").WriteAllText("deep");

            _root.Combine("from").CopyTo(_root.Combine("to"));

            Assert.Equal("deep", _root.Combine("to", "inner").GetFile("c.txt").ReadAllText());
            Assert.Equal(new[] { "inner" }, _root.Combine("to").GetDirectories().Select(x => x.Name));
        }

        [Fact]
        public void OpenWriteRefusesToOverwriteUnlessAsked()
        {
            var file = _root.GetFile("existing.txt");
            file.WriteAllText("old");

            Assert.Throws<IOException>(() => file.OpenWrite().Dispose());
            file.OpenWrite(overwrite: true).Dispose();
            Assert.Equal("", file.ReadAllText());
        }

        [Fact]
        public void CreateZipStoresFilesRelativeToBaseAndSkipsMissingPaths()
        {
            _root.GetFile("data.xml").WriteAllText("<x/>");
            _root.Combine("Analytics", "Rooms").GetFile("2020.xml").WriteAllText("<y/>");
            var zipPath = _root.GetFile("backup.zip");

            ZipFileHelper.CreateZip(_root, zipPath, new[] { _root.GetFile("data.xml").Path, _root.Combine("Analytics").Path, _root.Combine("Missing").Path });

            using (var archive = System.IO.Compression.ZipFile.OpenRead(zipPath))
                Assert.Equal(new[] { "Analytics/Rooms/2020.xml", "data.xml" }, archive.Entries.Select(x => x.FullName).OrderBy(x => x));
        }
    }
}
