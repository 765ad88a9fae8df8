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
            _storage.AddCollection("DisplayScreen", new[] { new { Id = 3, Name = "Lobby", LastAccessedTime = accessed, RoomIds = new[] { 1, 2 } } }, "AreaDisplayScreen");

            var screen = _storage.ReadCollection<Screen>("DisplayScreen").Single();

            Assert.True(_folder.GetFile("DisplayScreenCollection.xml").Exists);
            Assert.Equal(3, screen.Id);
            Assert.Equal("Lobby", screen.Name);
            Assert.Equal("AreaDisplayScreen", screen.Type);
            Assert.Equal(accessed, screen.LastAccessedTime);
            Assert.Equal(new[] { 1, 2 }, screen.RoomIds);
            Assert.Null(screen.Capacity);
        }

        [Fact]
        public void AddedItemIsAppended()
        {
            _storage.AddCollection("Language", new[] { new { Id = 1, Name = "English" } });

            _storage.AddCollectionItem("Language", new { Id = 7, Name = "Français" });

            Assert.Equal(new[] { "English", "Français" }, _storage.ReadCollection<Screen>("Language").Select(x => x.Name));
        }

        [Fact]
        public void RemovedCollectionNoLongerExistsAndReadsEmpty()
        {
            _storage.AddCollection("Migration", Enumerable.Empty<Screen>());

            _storage.RemoveCollection("Migration");

            Assert.False(_storage.Exists("Migration"));
            Assert.Empty(_storage.ReadCollection<Screen>("Migration"));
        }

        [Fact]
        public void PropertiesAreRenamedAndChangedWhereThePredicateHolds()
        {
            _storage.AddCollection("DisplayScreen", new[] { new { Id = 1, name = "A" }, new { Id = 2, name = "B" } });

            _storage.RenameProperty("DisplayScreen", "name", "Name");
            _storage.ChangePropertyValue<Screen, string>("DisplayScreen", "Name", "Changed", x => x.Id == 2);

            Assert.Equal(new[] { "A", "Changed" }, _storage.ReadCollection<Screen>("DisplayScreen").Select(x => x.Name));
        }

        [Fact]
        public void PropertyIsAddedAndRemovedAtAnIndexOnly()
        {
            _storage.AddCollection("DisplayScreen", new[] { new { Id = 1, Capacity = 4 }, new { Id = 2, Capacity = 6 } });

            _storage.RemoveProperty("DisplayScreen", 0, "Capacity");
            _storage.AddProperty("DisplayScreen", 1, "IncludedRooms", new[] { new Room { Id = 5 } });

            var screens = _storage.ReadCollection<Screen>("DisplayScreen").ToList();
            Assert.Equal(new int?[] { null, 6 }, screens.Select(x => x.Capacity));
            Assert.Null(screens[0].IncludedRooms);
            Assert.Equal(5, screens[1].IncludedRooms.Single().Id);
        }

        [Fact]
        public void InterruptedSaveIsReadFromTheTemporaryFile()
        {
            _storage.AddCollection("AppUser", new[] { new { Id = 1, Name = "admin" } });
            File.Move(_folder.GetFile("AppUserCollection.xml").Path, _folder.GetFile("AppUserCollection.xml.temp").Path);

            Assert.True(_storage.Exists("AppUser"));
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
            public List<Room> IncludedRooms { get; set; }
        }

        private class Room
        {
            public int Id { get; set; }
        }
    }
}
