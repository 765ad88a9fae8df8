/*
 * Migration 11 adds a LastScreenAccess property to RawConfiguration, holding the latest
 * LastAccessedTime of any stored display screen, converted to UTC.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Tallerel.Persistence.Xml;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(11)]
    public class AddLastScreenAccessToConfiguration : MigrationBase
    {
        public override void Up()
        {
            // DateTime.MinValue is kept when there is no DisplayScreen collection or it has no
            // screens.
            var lastScreenAccess=DateTime.MinValue;
            if (Storage.Exists("DisplayScreen"))
            {
                var displayShapes = Storage.ReadCollection<DisplayScreenShape>("DisplayScreen").ToList();
                if (displayShapes.Count > 0)
                    lastScreenAccess = displayShapes.Max(x => x.LastAccessedTime);
            }


            Storage.AddProperty("RawConfiguration","LastScreenAccess",lastScreenAccess.ToUniversalTime());
        }

        /// <summary>
        /// Reads only the LastAccessedTime field of each stored screen.
        /// </summary>
        private class DisplayScreenShape
        {
            public DateTime LastAccessedTime { get;  set ;}
        }
    }
}
