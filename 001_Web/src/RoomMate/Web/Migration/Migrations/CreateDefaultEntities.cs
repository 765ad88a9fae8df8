/*
 * Migration 1 seeds storage with three Language entries and one RawConfiguration item; the later
 * migrations that read RawConfiguration with Single depend on there being exactly this one item.
 */
using System;
using System.Globalization;
using System.Xml;
using Tallerel;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(1)]
    public class CreateDefaultEntities : MigrationBase
    {
        public override void Up()
        {
            Storage.AddCollection("Language", new[]
            {
                new { Id = 1, name = "English", language_code = "en-US" },
                new { Id = 2, name = "Dansk", language_code = "da-DK" },
                new { Id = 3, name = "Norsk", language_code = "nb-NO" }
            });

            Storage.AddCollection("RawConfiguration",
                new[]
                {
                    new
                    {
                        // The defaults come from the server at install time: the current UTC time
                        // in XML form, the local time zone, and the current culture's short date
                        // and time patterns.
                        LastAccessTime = XmlConvert.ToString(SystemTime.UtcNow(), XmlDateTimeSerializationMode.Utc),
                        IPAddress = "",
                        TimeZone = TimeZoneInfo.Local.Id,
                        DateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                        TimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern
                    }
                });
        }
    }
}
