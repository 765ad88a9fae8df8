/*
 * Reads interaction logs for each screen from XML files under the displays analytics folder, with
 * one subfolder per screen named by its numeric Id. ReadAnalytics walks the screens, and
 * ReadAllAnalyticsFor merges all interaction files of one screen, keeping only records that pass
 * IsValid. Screens without a folder are dropped. A screen whose folder has no valid records still
 * gets an entry with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Tallerel.IO;

namespace Display.Migrations.Legacy
{
    internal class LegacyScreenAnalytics
    {
        public int ScreenId { get; set; }
        public ReadOnlyCollection<LegacyInteractivityRecord> Interactitivy { get; set; }

        public static IEnumerable<LegacyScreenAnalytics> ReadAnalytics(DirectoryPath displayAnalyticsDirectory, IEnumerable<LegacyDisplayScreen> displays)
        {
            if (displayAnalyticsDirectory == null) throw new ArgumentNullException(nameof(displayAnalyticsDirectory));
            if (displays == null) throw new ArgumentNullException(nameof(displays));

            if (!displayAnalyticsDirectory.Exists)
            {
                return Enumerable.Empty<LegacyScreenAnalytics>();
            }

            // ToList forces every screen's files to be read during this call.
            return displays.Select(x => ReadAllAnalyticsFor(x, displayAnalyticsDirectory)).Where(x => x != null).ToList();
        }

        private static LegacyScreenAnalytics ReadAllAnalyticsFor(LegacyDisplayScreen display, DirectoryPath displayAnalyticsDirectory)
        {
            // Id 7 maps to the subfolder named 7.
            var displayDirectory = displayAnalyticsDirectory.Combine(display.Id.ToString());

            if (!displayDirectory.Exists)
            {
                return null;
            }

            var allInteractivity = new List<LegacyInteractivityRecord>();
            // Only files ending in -analytics-interactivity.xml are read, in file-name order.
            // Records keep that order plus document order and, unlike room analytics, are not
            // sorted by time.
            var analyticsFiles = displayDirectory.GetFiles().Where(f => f.FileName.EndsWith("-analytics-interactivity.xml")).OrderBy(f => f.FileName);

            foreach (var analyticsFile in analyticsFiles)
            {
                using (var stream = analyticsFile.OpenRead())
                {
                    XDocument document = XDocument.Load(stream);
                    // recordedAt and duration are required: a missing attribute throws on .Value
                    // and a non-integer duration throws in int.Parse, so Duration is never null
                    // here. The string casts give null for an absent roomAddress, commandType or
                    // appointmentId instead of throwing.
                    allInteractivity.AddRange(document.Descendants("Interaction").Select(e => new LegacyInteractivityRecord
                    {
                        RecordedAt = DateTimeOffset.Parse(e.Attribute("recordedAt").Value).UtcDateTime,
                        RoomAddress = (string)e.Attribute("roomAddress"),
                        CommandType = (string)e.Attribute("commandType"),
                        AppointmentId = (string)e.Attribute("appointmentId"),
                        Duration = int.Parse(e.Attribute("duration").Value)
                    }));
                }
            }

            return new LegacyScreenAnalytics
            {
                ScreenId = display.Id,
                Interactitivy = allInteractivity.Where(x => x.IsValid).ToReadOnly()
            };
        }
    }
}
