/*
 * Migration 21 replaces the RoomIds list of area, reception and mobile display screens with an
 * IncludedRooms array whose entries each hold an Id; screens of other types are left unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(21)]
    public class ChangeReceptionAreaIncludedRooms : MigrationBase
    {
        public override void Up()
        {
            if (!Storage.Exists("DisplayScreen")) return;

            // Positions in this list are used as indexes for RemoveProperty and AddProperty, so
            // they must match the stored order of the screens.
            var displayScreens = Storage.ReadCollection<MultiDisplayScreenShape>("DisplayScreen").ToList();

            for (int i = 0; i < displayScreens.Count; i++)
            {
                MultiDisplayScreenShape displayScreen = displayScreens[i];
                if(displayScreen.Type=="AreaDisplayScreen" || displayScreen.Type == "ReceptionDisplayScreen" || displayScreen.Type=="MobileDisplayScreen")
                {
                    // A screen without RoomIds gets an empty IncludedRooms array; RoomIds 3 and 5
                    // become two IncludedRoom entries with Id 3 and Id 5.
                    var roomIds = displayScreen.RoomIds ?? new List<int>();

                    Storage.RemoveProperty("DisplayScreen",i,"RoomIds");
                    Storage.AddProperty("DisplayScreen",i,"IncludedRooms", roomIds.Select(x=>new IncludedRoom
                    {
                        Id = x
                    }).ToArray());
                }
                
            }

        }

        private class IncludedRoom
        {
            public int Id { get; set; }
        }

        /// <summary>
        /// Maps a RoomIds element with Id children; Type is taken from the type XML attribute.
        /// </summary>
        private class MultiDisplayScreenShape
        {
            [XmlArray("RoomIds")]
            [XmlArrayItem("Id")]
            public List<int> RoomIds { get; set; }

            [Tallerel.Persistence.Xml.FromXmlAttribute("type")]
            public string Type { get; set; }
        }
    }
}
