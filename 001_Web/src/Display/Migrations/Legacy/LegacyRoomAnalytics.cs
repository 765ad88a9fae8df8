/*
 * Reads appointment history for each room from XML files under the rooms analytics folder, with
 * one subfolder per room named by its Address. ReadAnalytics visits each room, and
 * ReadAllAnalyticsFor merges every matching file in that room's folder into one list ordered by
 * Start. ReadLastSyncPoint then adds the time stored in the room's housekeeping file. Rooms
 * without a folder are left out rather than returned empty.
 */
namespace Display.Migrations.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;
    using Tallerel.IO;

    internal class LegacyRoomAnalytics
    {
        public int RoomId { get; set; }
        public DateTime? LastCollectedAt { get; set; }
        public ReadOnlyCollection<LegacyAppointmentRecord> Appointments { get; set; }

        public static IEnumerable<LegacyRoomAnalytics> ReadAnalytics(DirectoryPath roomAnalyticsDirectory, IEnumerable<LegacyRoomAtDisplay> rooms)
        {
            if (roomAnalyticsDirectory == null) throw new ArgumentNullException(nameof(roomAnalyticsDirectory));
            if (rooms == null) throw new ArgumentNullException(nameof(rooms));

            if (!roomAnalyticsDirectory.Exists)
            {
                return Enumerable.Empty<LegacyRoomAnalytics>();
            }

            // ToList reads every room's files during this call, not when the caller enumerates.
            return rooms.Select(x => ReadAllAnalyticsFor(x, roomAnalyticsDirectory)).Where(x => x != null).ToList();
        }

        private static LegacyRoomAnalytics ReadAllAnalyticsFor(LegacyRoomAtDisplay room, DirectoryPath roomAnalyticsDirectory)
        {
            // The subfolder name is the room's Address as it stands.
            var roomDirectory = roomAnalyticsDirectory.Combine(room.Address);

            if (!roomDirectory.Exists)
            {
                return null;
            }

            var allAppointments = new List<LegacyAppointmentRecord>();
            // Only files ending in -analytics-data.xml are read, in file-name order. The later
            // stable sort by Start means this order matters only for appointments with equal
            // Start.
            var analyticsFiles = roomDirectory.GetFiles().Where(f => f.FileName.EndsWith("-analytics-data.xml")).OrderBy(f => f.FileName);
            
            foreach (var analyticsFile in analyticsFiles)
            {
                using (var stream = analyticsFile.OpenRead())
                {
                    XDocument document = XDocument.Load(stream);
                    // Every Appointment element at any depth becomes a record, and duplicate ids
                    // across files are all kept. A missing id, start or end attribute throws on
                    // .Value. Times with an offset are converted, so 10:00+02:00 becomes 08:00
                    // UTC.
                    allAppointments.AddRange(document.Descendants("Appointment").Select(e => new LegacyAppointmentRecord
                    {
                        Id = e.Attribute("id").Value,
                        Start = DateTimeOffset.Parse(e.Attribute("start").Value).UtcDateTime,
                        End = DateTimeOffset.Parse(e.Attribute("end").Value).UtcDateTime
                    }));
                }
            }

            return new LegacyRoomAnalytics
            {
                RoomId = room.Id,
                Appointments = allAppointments.OrderBy(x => x.Start).ToReadOnly(),
                LastCollectedAt = ReadLastSyncPoint(roomDirectory.GetFile("housekeeping"))
            };
        }

        /// <summary>
        /// Returns null when the housekeeping file is absent. Otherwise its whole text must parse
        /// as one date-time, converted to UTC like the appointment times, or the call throws.
        /// </summary>
        private static DateTime? ReadLastSyncPoint(FilePath houseKeepingFilePath)
        {
            if (!houseKeepingFilePath.Exists)
            {
                return null;
            }

            var text = houseKeepingFilePath.ReadAllText();
            return DateTimeOffset.Parse(text).UtcDateTime;
        }
    }
}
