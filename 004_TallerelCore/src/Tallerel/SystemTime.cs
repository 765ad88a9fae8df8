using System;
using System.Globalization;

namespace Tallerel
{
    /// <summary>
    /// The program's clock. Tests set <see cref="UtcNow"/> to a fixed time and put back <see cref="Reset"/> afterwards;
    /// every other member follows it.
    /// </summary>
    public static class SystemTime
    {
        /// <summary>The current time in UTC; replaceable for tests.</summary>
        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;

        /// <summary>Puts back the machine's clock.</summary>
        public static void Reset() => UtcNow = () => DateTime.UtcNow;

        /// <summary>The current time in the machine's local zone.</summary>
        public static DateTime Now => DateTime.SpecifyKind(UtcNow(), DateTimeKind.Utc).ToLocalTime();

        /// <summary>The current clock time in <paramref name="timeZone"/>.</summary>
        public static DateTime DateTimeNow(TimeZoneInfo timeZone)
        {
            if (timeZone == null) throw new ArgumentNullException(nameof(timeZone));
            // This follows UtcNow, so a fixed test time gives a fixed wall-clock time in the zone.
            return DateTimeWithZone.FromUtc(UtcNow(), timeZone).LocalTime;
        }

        /// <summary>The time of day of <paramref name="dateTime"/> in the short time pattern of <paramref name="culture"/>.</summary>
        public static string GetTime(DateTime dateTime, CultureInfo culture)
        {
            // A null culture means the current culture.
            culture = culture ?? CultureInfo.CurrentCulture;
            return dateTime.ToString(culture.DateTimeFormat.ShortTimePattern, culture);
        }

        /// <summary>The order of day, month and year in the current culture's short date pattern.</summary>
        public static DateFormatInfo DateFormat => new DateFormatInfo(CultureInfo.CurrentCulture);

        /// <summary>
        /// Reads a date as the current culture writes it (its short date pattern first, then its other forms),
        /// or as yyyy-MM-dd.
        /// </summary>
        public static bool TryParseCultureDependentDate(string value, out Date date)
        {
            return Date.TryParse(value, CultureInfo.CurrentCulture, out date);
        }
    }
}
