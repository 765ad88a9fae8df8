using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallerel
{
    public static class TimeZoneInfoExtensions
    {
        /// <summary>The zones ordered for a pick list: by UTC offset, then by display name.</summary>
        public static List<TimeZoneInfo> ToOrderedTimeZoneList(this IEnumerable<TimeZoneInfo> timeZones)
        {
            if (timeZones == null) throw new ArgumentNullException(nameof(timeZones));
            // BaseUtcOffset ignores daylight saving. Id as the last key keeps the order stable for
            // zones that share an offset and display name.
            return timeZones.OrderBy(x => x.BaseUtcOffset)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.Id, StringComparer.Ordinal)
                .ToList();
        }
    }
}
