/*
 * Builds two case-insensitive dictionaries from the table below when the type is first used:
 * Windows id to its IANA ids, and IANA id back to one Windows id. GetAlternativeIds tries the
 * Windows direction first and then the IANA one, and returns an empty sequence for an id that
 * neither dictionary knows. FindByRegionName is a separate lookup from the region text of a
 * Windows display name to a Windows id. Nothing here writes the dictionaries after the static
 * constructor, so every later call only reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallerel
{
    /// <summary>
    /// Windows time zone ids and the IANA ids of the same zones (the "001" rows of CLDR's windowsZones), so that an id
    /// written on one kind of system (Exchange and Windows hosts use the Windows ids) is found on the other (Mono on
    /// Linux knows only the IANA ids). Where IANA renamed a zone both names are given, the newer first.
    /// </summary>
    internal static class WindowsTimeZones
    {
        /// <summary>
        /// Each row holds a Windows id and one or more IANA ids joined by '|'. IANA's Etc zones
        /// invert the sign, so "Etc/GMT+12" is twelve hours behind UTC and sits beside "Dateline
        /// Standard Time". Some IANA ids appear in more than one row: "Etc/GMT+2" for "UTC-02" and
        /// "Mid-Atlantic Standard Time", and "Asia/Kamchatka" for "Russia Time Zone 11" and
        /// "Kamchatka Standard Time". The reverse lookup finds the earlier row, so row order
        /// matters.
        /// </summary>
        private static readonly string[,] Table =
        {
            { "Dateline Standard Time", "Etc/GMT+12" },
            { "UTC-11", "Etc/GMT+11" },
            { "Aleutian Standard Time", "America/Adak" },
            { "Hawaiian Standard Time", "Pacific/Honolulu" },
            { "Marquesas Standard Time", "Pacific/Marquesas" },
            { "Alaskan Standard Time", "America/Anchorage" },
            { "UTC-09", "Etc/GMT+9" },
            { "Pacific Standard Time (Mexico)", "America/Tijuana" },
            { "UTC-08", "Etc/GMT+8" },
            { "Pacific Standard Time", "America/Los_Angeles" },
            { "US Mountain Standard Time", "America/Phoenix" },
            { "Mountain Standard Time (Mexico)", "America/Mazatlan|America/Chihuahua" },
            { "Mountain Standard Time", "America/Denver" },
            { "Yukon Standard Time", "America/Whitehorse" },
            { "Central America Standard Time", "America/Guatemala" },
            { "Central Standard Time", "America/Chicago" },
            { "Easter Island Standard Time", "Pacific/Easter" },
            { "Central Standard Time (Mexico)", "America/Mexico_City" },
            { "Canada Central Standard Time", "America/Regina" },
            { "SA Pacific Standard Time", "America/Bogota" },
            { "Eastern Standard Time (Mexico)", "America/Cancun" },
            { "Eastern Standard Time", "America/New_York" },
            { "Haiti Standard Time", "America/Port-au-Prince" },
            { "Cuba Standard Time", "America/Havana" },
            { "US Eastern Standard Time", "America/Indiana/Indianapolis|America/Indianapolis" },
            { "Turks And Caicos Standard Time", "America/Grand_Turk" },
            { "Paraguay Standard Time", "America/Asuncion" },
            { "Atlantic Standard Time", "America/Halifax" },
            { "Venezuela Standard Time", "America/Caracas" },
            { "Central Brazilian Standard Time", "America/Cuiaba" },
            { "SA Western Standard Time", "America/La_Paz" },
            { "Pacific SA Standard Time", "America/Santiago" },
            { "Newfoundland Standard Time", "America/St_Johns" },
            { "Tocantins Standard Time", "America/Araguaina" },
            { "E. South America Standard Time", "America/Sao_Paulo" },
            { "SA Eastern Standard Time", "America/Cayenne" },
            { "Argentina Standard Time", "America/Argentina/Buenos_Aires|America/Buenos_Aires" },
            { "Greenland Standard Time", "America/Nuuk|America/Godthab" },
            { "Montevideo Standard Time", "America/Montevideo" },
            { "Magallanes Standard Time", "America/Punta_Arenas" },
            { "Saint Pierre Standard Time", "America/Miquelon" },
            { "Bahia Standard Time", "America/Bahia" },
            { "UTC-02", "Etc/GMT+2" },
            { "Mid-Atlantic Standard Time", "Etc/GMT+2" },
            { "Azores Standard Time", "Atlantic/Azores" },
            { "Cape Verde Standard Time", "Atlantic/Cape_Verde" },
            { "UTC", "Etc/UTC|UTC" },
            { "GMT Standard Time", "Europe/London" },
            { "Greenwich Standard Time", "Atlantic/Reykjavik" },
            { "Sao Tome Standard Time", "Africa/Sao_Tome" },
            { "Morocco Standard Time", "Africa/Casablanca" },
            { "W. Europe Standard Time", "Europe/Berlin" },
            { "Central Europe Standard Time", "Europe/Budapest" },
            { "Romance Standard Time", "Europe/Paris" },
            { "Central European Standard Time", "Europe/Warsaw" },
            { "W. Central Africa Standard Time", "Africa/Lagos" },
            { "Jordan Standard Time", "Asia/Amman" },
            { "GTB Standard Time", "Europe/Bucharest" },
            { "Middle East Standard Time", "Asia/Beirut" },
            { "Egypt Standard Time", "Africa/Cairo" },
            { "E. Europe Standard Time", "Europe/Chisinau" },
            { "Syria Standard Time", "Asia/Damascus" },
            { "West Bank Standard Time", "Asia/Hebron" },
            { "South Africa Standard Time", "Africa/Johannesburg" },
            { "FLE Standard Time", "Europe/Kyiv|Europe/Kiev" },
            { "Israel Standard Time", "Asia/Jerusalem" },
            { "South Sudan Standard Time", "Africa/Juba" },
            { "Kaliningrad Standard Time", "Europe/Kaliningrad" },
            { "Sudan Standard Time", "Africa/Khartoum" },
            { "Libya Standard Time", "Africa/Tripoli" },
            { "Namibia Standard Time", "Africa/Windhoek" },
            { "Arabic Standard Time", "Asia/Baghdad" },
            { "Turkey Standard Time", "Europe/Istanbul" },
            { "Arab Standard Time", "Asia/Riyadh" },
            { "Belarus Standard Time", "Europe/Minsk" },
            { "Russian Standard Time", "Europe/Moscow" },
            { "E. Africa Standard Time", "Africa/Nairobi" },
            { "Volgograd Standard Time", "Europe/Volgograd" },
            { "Iran Standard Time", "Asia/Tehran" },
            { "Arabian Standard Time", "Asia/Dubai" },
            { "Astrakhan Standard Time", "Europe/Astrakhan" },
            { "Azerbaijan Standard Time", "Asia/Baku" },
            { "Russia Time Zone 3", "Europe/Samara" },
            { "Mauritius Standard Time", "Indian/Mauritius" },
            { "Saratov Standard Time", "Europe/Saratov" },
            { "Georgian Standard Time", "Asia/Tbilisi" },
            { "Caucasus Standard Time", "Asia/Yerevan" },
            { "Afghanistan Standard Time", "Asia/Kabul" },
            { "West Asia Standard Time", "Asia/Tashkent" },
            { "Ekaterinburg Standard Time", "Asia/Yekaterinburg" },
            { "Pakistan Standard Time", "Asia/Karachi" },
            { "Qyzylorda Standard Time", "Asia/Qyzylorda" },
            { "India Standard Time", "Asia/Kolkata|Asia/Calcutta" },
            { "Sri Lanka Standard Time", "Asia/Colombo" },
            { "Nepal Standard Time", "Asia/Kathmandu|Asia/Katmandu" },
            { "Central Asia Standard Time", "Asia/Bishkek|Asia/Almaty" },
            { "Bangladesh Standard Time", "Asia/Dhaka" },
            { "Omsk Standard Time", "Asia/Omsk" },
            { "Myanmar Standard Time", "Asia/Yangon|Asia/Rangoon" },
            { "SE Asia Standard Time", "Asia/Bangkok" },
            { "Altai Standard Time", "Asia/Barnaul" },
            { "W. Mongolia Standard Time", "Asia/Hovd" },
            { "North Asia Standard Time", "Asia/Krasnoyarsk" },
            { "N. Central Asia Standard Time", "Asia/Novosibirsk" },
            { "Tomsk Standard Time", "Asia/Tomsk" },
            { "China Standard Time", "Asia/Shanghai" },
            { "North Asia East Standard Time", "Asia/Irkutsk" },
            { "Singapore Standard Time", "Asia/Singapore" },
            { "W. Australia Standard Time", "Australia/Perth" },
            { "Taipei Standard Time", "Asia/Taipei" },
            { "Ulaanbaatar Standard Time", "Asia/Ulaanbaatar" },
            { "Aus Central W. Standard Time", "Australia/Eucla" },
            { "Transbaikal Standard Time", "Asia/Chita" },
            { "Tokyo Standard Time", "Asia/Tokyo" },
            { "North Korea Standard Time", "Asia/Pyongyang" },
            { "Korea Standard Time", "Asia/Seoul" },
            { "Yakutsk Standard Time", "Asia/Yakutsk" },
            { "Cen. Australia Standard Time", "Australia/Adelaide" },
            { "AUS Central Standard Time", "Australia/Darwin" },
            { "E. Australia Standard Time", "Australia/Brisbane" },
            { "AUS Eastern Standard Time", "Australia/Sydney" },
            { "West Pacific Standard Time", "Pacific/Port_Moresby" },
            { "Tasmania Standard Time", "Australia/Hobart" },
            { "Vladivostok Standard Time", "Asia/Vladivostok" },
            { "Lord Howe Standard Time", "Australia/Lord_Howe" },
            { "Bougainville Standard Time", "Pacific/Bougainville" },
            { "Russia Time Zone 10", "Asia/Srednekolymsk" },
            { "Magadan Standard Time", "Asia/Magadan" },
            { "Norfolk Standard Time", "Pacific/Norfolk" },
            { "Sakhalin Standard Time", "Asia/Sakhalin" },
            { "Central Pacific Standard Time", "Pacific/Guadalcanal" },
            { "Russia Time Zone 11", "Asia/Kamchatka" },
            { "Kamchatka Standard Time", "Asia/Kamchatka" },
            { "New Zealand Standard Time", "Pacific/Auckland" },
            { "UTC+12", "Etc/GMT-12" },
            { "Fiji Standard Time", "Pacific/Fiji" },
            { "Chatham Islands Standard Time", "Pacific/Chatham" },
            { "UTC+13", "Etc/GMT-13" },
            { "Tonga Standard Time", "Pacific/Tongatapu" },
            { "Samoa Standard Time", "Pacific/Apia" },
            { "Line Islands Standard Time", "Pacific/Kiritimati" }
        };

        /// <summary>The Windows names of zones in Windows display names that hold no city.</summary>
        private static readonly Dictionary<string, string> RegionNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Coordinated Universal Time"] = "UTC",
            ["Eastern Time (US & Canada)"] = "Eastern Standard Time",
            ["Central Time (US & Canada)"] = "Central Standard Time",
            ["Mountain Time (US & Canada)"] = "Mountain Standard Time",
            ["Pacific Time (US & Canada)"] = "Pacific Standard Time",
            ["Atlantic Time (Canada)"] = "Atlantic Standard Time",
            ["Alaska"] = "Alaskan Standard Time",
            ["Hawaii"] = "Hawaiian Standard Time",
            ["Arizona"] = "US Mountain Standard Time",
            ["Indiana (East)"] = "US Eastern Standard Time",
            ["Newfoundland"] = "Newfoundland Standard Time",
            ["Saskatchewan"] = "Canada Central Standard Time"
        };

        /// <summary>
        /// The key is a Windows id and the value is its IANA ids as split from the table, in table
        /// order with the newest name first.
        /// </summary>
        private static readonly Dictionary<string, string[]> WindowsToIana = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps each IANA id, including an older name after a '|', to the first Windows id whose
        /// row lists it.
        /// </summary>
        private static readonly Dictionary<string, string> IanaToWindows = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs once, before the type is first used, so both dictionaries are full before any
        /// lookup reaches them.
        /// </summary>
        static WindowsTimeZones()
        {
            // GetLength(0) is the number of rows. Column 0 holds the Windows id and column 1 holds
            // the IANA text.
            for (var i = 0; i < Table.GetLength(0); i++)
            {
                var windowsId = Table[i, 0];
                // "Asia/Kolkata|Asia/Calcutta" splits into two ids, and both of them will map back
                // to "India Standard Time".
                var ianaIds = Table[i, 1].Split('|');
                // Assigning through the indexer means a repeated Windows id would replace the
                // earlier row's ids instead of throwing, as Add would.
                WindowsToIana[windowsId] = ianaIds;
                // The filter keeps the first claim on an IANA id. When the "Kamchatka Standard
                // Time" row comes, "Asia/Kamchatka" already maps to "Russia Time Zone 11" and is
                // skipped.
                foreach (var ianaId in ianaIds.Where(x => !IanaToWindows.ContainsKey(x)))
                {
                    IanaToWindows[ianaId] = windowsId;
                }
            }
        }

        /// <summary>The ids that may name the same zone as <paramref name="id"/> on the other kind of system.</summary>
        public static IEnumerable<string> GetAlternativeIds(string id)
        {
            // Windows ids win. "UTC" is both a Windows id and one of its own IANA ids, so it
            // returns "Etc/UTC" and "UTC" rather than the reverse mapping. Case is ignored, so
            // "utc" gives the same result. A null id throws from the dictionary lookup.
            if (WindowsToIana.TryGetValue(id, out var ianaIds))
            {
                // The ids come in table order, so a caller that tries them in turn meets the newer
                // IANA name before the older one.
                return ianaIds;
            }

            // An IANA id yields exactly one Windows id; for example, "Asia/Calcutta" gives "India
            // Standard Time". Any other id gives an empty sequence, not null.
            return IanaToWindows.TryGetValue(id, out var windowsId) ? new[] { windowsId } : Enumerable.Empty<string>();
        }

        /// <summary>The Windows id of a region name such as "Eastern Time (US &amp; Canada)", or null.</summary>
        public static string FindByRegionName(string name)
        {
            // Surrounding spaces are trimmed and case is ignored, but the whole text must match a
            // key. "(UTC-05:00) Eastern Time (US & Canada)", with its offset prefix, finds nothing
            // and returns null. A null name fails at Trim.
            return RegionNames.TryGetValue(name.Trim(), out var windowsId) ? windowsId : null;
        }
    }
}
