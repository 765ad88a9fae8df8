/*
 * Loads one tenant's legacy data folder into a single object: XML collections are read through
 * XmlStorageTransformationProvider, confirmed meetings come from an ESENT persistent dictionary,
 * and room and screen analytics come from XML files under Analytics. Rooms, screens and defect
 * options are sorted by Id and turned into lists first. Screen names are then filled from the
 * rooms, and the room and screen lists drive the two analytics readers. Both analytics results are
 * turned into lists before the object is returned.
 */
namespace Display.Migrations.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Microsoft.Isam.Esent.Collections.Generic;
    using Tallerel.IO;
    using Tallerel.Persistence.Xml;

    internal class LegacyData
    {
        public string TenantName { get; set; }
        public LegacyAppUser AppUser { get; set; }
        public LegacyRawConfiguration RawConfiguration { get; set; }
        public IEnumerable<LegacyRoomAtDisplay> RoomAtDisplays { get; set; }
        public IEnumerable<LegacyDisplayScreen> DisplayScreens { get; set; }
        public IEnumerable<LegacyDefectOption> DefectOptions { get; set; }
        public IDictionary<string, DateTime> ConfirmedMeetings { get; set; }
        public IEnumerable<LegacyRoomAnalytics> RoomAnalytics { get; set; }
        public IEnumerable<LegacyScreenAnalytics> ScreenAnalytics { get; set; }

        public static LegacyData Load(DirectoryPath dataDirectory)
        {
            if (dataDirectory == null) throw new ArgumentNullException(nameof(dataDirectory));

            var provider = new XmlStorageTransformationProvider(dataDirectory);

            var appUsers = provider.ReadCollection<LegacyAppUser>("AppUser");
            var rawConfigurations = provider.ReadCollection<LegacyRawConfiguration>("RawConfiguration");
            var rooms = provider.ReadCollection<LegacyRoomAtDisplay>("RoomAtDisplay").OrderBy(x => x.Id).ToList();
            var displayScreens = provider.ReadCollection<LegacyDisplayScreen>("DisplayScreen").OrderBy(x => x.Id).ToList();
            var defectOptions = provider.ReadCollection<LegacyDefectOption>("DefectOption").OrderBy(x => x.Id).ToList();

            // Screens stored without a name take their room's DisplayName. Single throws when no
            // room, or more than one, has the screen's RoomId, so a nameless screen with a null
            // RoomId, or with a RoomId missing from the rooms, makes the whole load fail.
            displayScreens.ForEach(x => { x.Name = x.Name ?? rooms.Single(r => r.Id == x.RoomId).DisplayName; });

            // Takes the tenant from the folder name with a case-insensitive prefix: tenant_acme or
            // TENANT_acme gives acme, while any other folder name gives an empty string.
            var tenantName = dataDirectory.Name.StartsWith("tenant_", StringComparison.OrdinalIgnoreCase)
                ? dataDirectory.Name.Substring("tenant_".Length)
                : string.Empty;

            return new LegacyData
            {
                TenantName = tenantName,
                AppUser = appUsers.FirstOrDefault(),
                RawConfiguration = rawConfigurations.FirstOrDefault(),
                RoomAtDisplays = rooms,
                DisplayScreens = displayScreens,
                DefectOptions = defectOptions,
                ConfirmedMeetings = ReadConfirmedMeetings(dataDirectory.Combine("ConfirmedMeetings")),
                RoomAnalytics = LegacyRoomAnalytics.ReadAnalytics(dataDirectory.Combine("Analytics", "Rooms"), rooms).ToList(),
                ScreenAnalytics = LegacyScreenAnalytics.ReadAnalytics(dataDirectory.Combine("Analytics", "Displays"), displayScreens).ToList()
            };
        }

        /// <summary>
        /// Returns an empty dictionary when the folder is missing.
        /// </summary>
        private static IDictionary<string, DateTime> ReadConfirmedMeetings(DirectoryPath dataDirectory)
        {
            if (!dataDirectory.Exists)
            {
                return new Dictionary<string, DateTime>();
            }

            // Any failure, including a single value that does not match the format, discards every
            // entry and not only the bad one.
            try
            {
                using (var dictionary = new PersistentDictionary<string, string>(dataDirectory))
                {
                    // Entries are copied into an ordinary dictionary inside the using block, so
                    // the result stays readable after the persistent dictionary is disposed.
                    // Values are 14-digit yyyyMMddHHmmss strings parsed with the invariant
                    // culture.
                    return new Dictionary<string, string>(dictionary)
                        .ToDictionary(x => x.Key, x => DateTime.ParseExact(x.Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
                }
            }
            catch (Exception)
            {
                // The ConfirmedMeetings directory seems to be corrupt, so we will start over
                return new Dictionary<string, DateTime>();
            }
        }
    }
}
