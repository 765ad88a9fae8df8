/*
 * Migration 4 moves the room embedded in each display screen into a separate RoomAtDisplay
 * collection and links each screen to its room through a new RoomId. Each screen also gains
 * TimeZoneId and ShowRoomImage values taken from its room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Tallerel.Persistence.Xml;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(4)]
    public class SeparateRoomsFromDisplays : MigrationBase
    {
        public override void Up()
        {
            if(!Storage.Exists("DisplayScreen"))
                return;

            var rooms = new List<RoomAtDisplayShape>();
            var displayScreens = Storage.ReadCollection<DisplayScreenShape>("DisplayScreen").ToList();
            for (int i = 0; i < displayScreens.Count; i++)
            {
                var displayScreen = displayScreens[i];

                // Room Ids follow screen position, so three screens get rooms 1, 2 and 3; i also
                // addresses the screen in AddProperty.
                int roomId = i + 1;
                var roomAtDisplay = displayScreen.RoomAtDisplay;
                roomAtDisplay.Id = roomId;
                // The room's name moves to NameInDataSource, and Name is left blank.
                roomAtDisplay.NameInDataSource = roomAtDisplay.Name;
                roomAtDisplay.Name = "";
                Storage.AddProperty("DisplayScreen", i, "RoomId", roomId);
                // A screen whose room has no time zone gets the server's local one; ShowRoomImage
                // is true only when the room had an image path.
                Storage.AddProperty("DisplayScreen", i, "TimeZoneId", roomAtDisplay.TimeZoneId ?? TimeZoneInfo.Local.Id );
                Storage.AddProperty("DisplayScreen", i, "ShowRoomImage", !string.IsNullOrEmpty(roomAtDisplay.ImagePath));

                rooms.Add(displayScreen.RoomAtDisplay);
            }

            // The embedded rooms are removed only after every screen has been processed, and are
            // then written as one collection tagged ExchangeRoom.
            Storage.RemoveProperty("DisplayScreen", "RoomAtDisplay");
            Storage.AddCollection("RoomAtDisplay", rooms, "ExchangeRoom");
        }

        private class DisplayScreenShape
        {
            public RoomAtDisplayShape RoomAtDisplay { get; set; }
        }

        private class RoomAtDisplayShape
        {
            public int Id { get; set; }
            public string TimeZoneId { get; set; }
            public string Name { get; set; }
            public string Address { get; set; }
            public string ImagePath { get; set; }
            public int? Capacity { get; set; }
            public string NameInDataSource { get; set; }
        }
    }
}
