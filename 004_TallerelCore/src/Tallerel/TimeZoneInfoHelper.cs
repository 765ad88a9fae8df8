using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;

namespace Tallerel
{
    /// <summary>
    /// Finds the machine's time zones by id, Windows or IANA alike (a setting written on Windows names
    /// "W. Europe Standard Time", Linux knows it as "Europe/Berlin"), or by the display name that Exchange gives.
    /// Found zones are kept (and for names also the misses), as looking one up reads the zone files on Mono.
    /// </summary>
    public static class TimeZoneInfoHelper
    {
        /// <summary>
        /// Ids are matched ignoring case. The names cache below compares exactly, so differently
        /// cased names get separate entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TimeZoneInfo> FoundById = new ConcurrentDictionary<string, TimeZoneInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, TimeZoneInfo> FoundByIdOrDisplayName = new ConcurrentDictionary<string, TimeZoneInfo>(StringComparer.Ordinal);
        /// <summary>
        /// The machine's zone list is read once, on first use; zones added later are not seen.
        /// </summary>
        private static readonly Lazy<ReadOnlyCollection<TimeZoneInfo>> SystemTimeZones = new Lazy<ReadOnlyCollection<TimeZoneInfo>>(TimeZoneInfo.GetSystemTimeZones);
        private static readonly Lazy<TimeZoneInfo> LocalZone = new Lazy<TimeZoneInfo>(FindLocal);
        /// <summary>
        /// "(UTC+01:00) Amsterdam, Berlin" gives sign "+", hours 1, minutes 00 and names
        /// "Amsterdam, Berlin". "(UTC) Dublin" has no sign group, so its offset is zero.
        /// </summary>
        private static readonly Regex DisplayNamePattern = new Regex(@"^\s*\((?:UTC|GMT)(?:(?<sign>[+-])(?<hours>\d{1,2}):(?<minutes>\d{2}))?\)\s*(?<names>.*)$", RegexOptions.Compiled);

        /// <summary>
        /// The machine's local zone as a zone that <see cref="FindSystemTimeZoneById"/> finds again by its id
        /// (on Linux <see cref="TimeZoneInfo.Local"/> may be called just "Local"); UTC where none can be told.
        /// </summary>
        public static TimeZoneInfo Local => LocalZone.Value;

        /// <summary>
        /// The machine's zone with this id, or with the Windows/IANA id of the same zone.
        /// </summary>
        /// <exception cref="TimeZoneNotFoundException">no such zone on this machine</exception>
        public static TimeZoneInfo FindSystemTimeZoneById(string id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            return TryFindSystemTimeZoneById(id, out var timeZone)
                ? timeZone
                : throw new TimeZoneNotFoundException($"The time zone '{id}' was not found on this machine.");
        }

        public static bool TryFindSystemTimeZoneById(string id, out TimeZoneInfo timeZone)
        {
            timeZone = null;
            // A blank id fails without touching the cache.
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            // The trimmed id is the cache key, so " UTC " and "utc" share an entry.
            id = id.Trim();
            if (FoundById.TryGetValue(id, out timeZone))
            {
                return true;
            }

            // The id as given is tried first, then its alternative ids, stopping at the first zone
            // found. Only hits are cached, so a miss is looked up again on the next call.
            timeZone = new[] { id }.Concat(WindowsTimeZones.GetAlternativeIds(id)).Select(TryFind).FirstOrDefault(x => x != null);
            if (timeZone != null)
            {
                FoundById[id] = timeZone;
            }

            return timeZone != null;
        }

        /// <summary>
        /// The machine's zone for an id, a zone name (standard or daylight) or a Windows display name such as
        /// "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna"; <c>null</c> where none matches.
        /// </summary>
        public static TimeZoneInfo FindSystemTimeZoneByIdOrDisplayName(string idOrDisplayName)
        {
            if (string.IsNullOrWhiteSpace(idOrDisplayName))
            {
                return null;
            }

            // misses are kept as null too: a display name would otherwise be looked up (and thrown on) at every call
            return FoundByIdOrDisplayName.GetOrAdd(idOrDisplayName.Trim(), FindByIdOrDisplayName);
        }

        private static TimeZoneInfo FindByIdOrDisplayName(string name)
        {
            // Order of tries: as an id, as a daylight name turned into its standard id, as any
            // zone name, then as a display name with an offset.
            if (TryFindSystemTimeZoneById(name, out var timeZone))
            {
                return timeZone;
            }

            // a Windows daylight name ("W. Europe Daylight Time") names the same zone as its standard name
            if (name.EndsWith(" Daylight Time", StringComparison.OrdinalIgnoreCase) &&
                TryFindSystemTimeZoneById(name.Substring(0, name.Length - " Daylight Time".Length) + " Standard Time", out timeZone))
            {
                return timeZone;
            }

            // The display, standard and daylight names are all compared, ignoring case.
            timeZone = SystemTimeZones.Value.FirstOrDefault(x =>
                string.Equals(x.DisplayName, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(x.StandardName, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(x.DaylightName, name, StringComparison.OrdinalIgnoreCase));

            return timeZone ?? FindByWindowsDisplayName(name);
        }

        /// <summary>
        /// The machine's own zone for a zone that may come from elsewhere (e.g. from Exchange): the one with its id
        /// or names, else one with the same offset and daylight saving rules.
        /// </summary>
        /// <exception cref="TimeZoneNotFoundException">no zone of this machine matches</exception>
        public static TimeZoneInfo FindAsSystemTimeZone(TimeZoneInfo timeZone)
        {
            if (timeZone == null) throw new ArgumentNullException(nameof(timeZone));

            // Order of tries: the zone's id, its display name, its standard name, and only then
            // any zone whose offset and adjustment rules are the same.
            var result = (TryFindSystemTimeZoneById(timeZone.Id, out var byId) ? byId : null)
                         ?? FindSystemTimeZoneByIdOrDisplayName(timeZone.DisplayName)
                         ?? FindSystemTimeZoneByIdOrDisplayName(timeZone.StandardName)
                         ?? SystemTimeZones.Value.FirstOrDefault(x => x.HasSameRules(timeZone));

            return result ?? throw new TimeZoneNotFoundException($"No time zone of this machine matches '{timeZone.Id}' ({timeZone.DisplayName}).");
        }

        private static TimeZoneInfo FindByWindowsDisplayName(string displayName)
        {
            var match = DisplayNamePattern.Match(displayName);
            if (!match.Success)
            {
                return null;
            }

            var offset = TimeSpan.Zero;
            if (match.Groups["sign"].Success)
            {
                // The pattern guarantees digits, so int.Parse cannot fail here. The sign negates
                // the whole span: "(UTC-03:30)" gives -3:30.
                offset = new TimeSpan(int.Parse(match.Groups["hours"].Value), int.Parse(match.Groups["minutes"].Value), 0);
                if (match.Groups["sign"].Value == "-") offset = offset.Negate();
            }

            var names = match.Groups["names"].Value;
            // The lookup by region names is tried before guessing from the city names.
            var windowsId = WindowsTimeZones.FindByRegionName(names);
            if (windowsId != null && TryFindSystemTimeZoneById(windowsId, out var byRegion))
            {
                return byRegion;
            }

            // "Amsterdam, Berlin, Bern" -> a zone with the same base offset whose IANA id ends in one of the cities
            foreach (var city in names.Split(',').Select(x => x.Trim().Replace(' ', '_')).Where(x => x.Length > 0))
            {
                var byCity = SystemTimeZones.Value.FirstOrDefault(x =>
                    x.BaseUtcOffset == offset && x.Id.EndsWith("/" + city, StringComparison.OrdinalIgnoreCase));
                if (byCity != null)
                {
                    return byCity;
                }
            }

            return null;
        }

        /// <summary>
        /// These failures become null so the caller moves on to the next candidate id. Any other
        /// exception still propagates.
        /// </summary>
        private static TimeZoneInfo TryFind(string id)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException || e is ArgumentException ||
                                      e is IOException || e is UnauthorizedAccessException || e is SecurityException)
            {
                return null;
            }
        }

        private static TimeZoneInfo FindLocal()
        {
            // Order of tries: the local zone's own id, the TZ variable, /etc/timezone, then a zone
            // with the same rules, and UTC last.
            var local = TimeZoneInfo.Local;
            if (TryFindSystemTimeZoneById(local.Id, out var byId))
            {
                return byId;
            }

            // A leading ':' is stripped, as in "TZ=:Europe/Berlin". An unset variable or a missing
            // file gives null, which the lookup rejects as blank.
            foreach (var candidate in new[] { Environment.GetEnvironmentVariable("TZ")?.TrimStart(':'), ReadEtcTimezone() })
            {
                if (TryFindSystemTimeZoneById(candidate, out var found))
                {
                    return found;
                }
            }

            return SystemTimeZones.Value.FirstOrDefault(x => x.HasSameRules(local)) ?? TimeZoneInfo.Utc;
        }

        private static string ReadEtcTimezone()
        {
            try
            {
                // The file holds a zone id on one line; Trim drops the trailing newline.
                return File.Exists("/etc/timezone") ? File.ReadAllText("/etc/timezone").Trim() : null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SecurityException)
            {
                return null;
            }
        }
    }
}
