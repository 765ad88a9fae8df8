/*
 * Each test gets a fresh instance, since xUnit builds one per test, and so its own temporary
 * folder, created in the constructor and deleted in Dispose. The tests write anonymous objects as
 * a named collection through the storage provider. They then read the collection back into the
 * private Screen class, which matches elements by property name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Tallerel.IO;
using Tallerel.Persistence.Xml;
using Xunit;

namespace RoomMate.Tests
{
    public class XmlStorageTests : IDisposable
    {
        private readonly DirectoryPath _folder = new DirectoryPath(Path.Combine(Path.GetTempPath(), "XmlStorageTests-" + Guid.NewGuid()));
        private readonly XmlStorageTransformationProvider _storage;

        public XmlStorageTests()
        {
            _folder.Create();
            _storage = new XmlStorageTransformationProvider(_folder);
        }

        public void Dispose() => _folder.Delete();

        [Fact]
        public void WrittenCollectionReadsBackWithTypeNestedListsAndDates()
        {
            var accessed = new DateTime(2020, 5, 1, 8, 30, 0, DateTimeKind.Utc);
            // The third argument is read back through Screen.Type, which is bound to the "type"
            // attribute.
            _storage.AddCollection("DisplayScreen", new[] { new { Id = 3, Name = "Lobby", LastAccessedTime = accessed, RoomIds = new[] { 1, 2 } } }, "AreaDisplayScreen");

            var screen = _storage.ReadCollection<Screen>("DisplayScreen").Single();

            Assert.True(_folder.GetFile("DisplayScreenCollection.xml").Exists);
            Assert.Equal(3, screen.Id);
            Assert.Equal("Lobby", screen.Name);
            Assert.Equal("AreaDisplayScreen", screen.Type);
            Assert.Equal(accessed, screen.LastAccessedTime);
            Assert.Equal(new[] { 1, 2 }, screen.RoomIds);
            // The written object has no Capacity, so the nullable property stays null.
            Assert.Null(screen.Capacity);
        }

        [Fact]
        public void InterruptedSaveIsReadFromTheTemporaryFile()
        {
            _storage.AddCollection("AppUser", new[] { new { Id = 1, Name = "admin" } });
            // Leaving only the .temp file is what a save stopped before its final rename would
            // leave.
            File.Move(_folder.GetFile("AppUserCollection.xml").Path, _folder.GetFile("AppUserCollection.xml.temp").Path);

            Assert.True(_storage.Exists("AppUser"));
            // Screen is reused here because only Name is checked; properties with no element keep
            // their defaults.
            Assert.Equal("admin", _storage.ReadCollection<Screen>("AppUser").Single().Name);
        }

        private class Screen
        {
            [FromXmlAttribute("type")]
            public string Type { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public int? Capacity { get; set; }
            public DateTime LastAccessedTime { get; set; }
            [XmlArray("RoomIds")]
            [XmlArrayItem("Id")]
            public List<int> RoomIds { get; set; }
        }
    }
}
