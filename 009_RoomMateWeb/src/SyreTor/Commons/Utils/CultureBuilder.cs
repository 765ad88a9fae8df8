using System.Globalization;

namespace SyreTor.Commons.Utils
{
    /// <summary>A culture with the names of a language and date and time patterns of one's own choosing.</summary>
    public static class CultureBuilder
    {
        public static CultureInfo BuildFrom(string cultureName, string dateFormat, string timeFormat)
        {
            // Both long patterns keep the culture's own.
            return BuildFrom(cultureName, dateFormat, null, timeFormat, null);
        }

        /// <summary>The culture <paramref name="cultureName"/> (writable) with each pattern given (empty ones keep the culture's own).</summary>
        public static CultureInfo BuildFrom(string cultureName, string shortDatePattern, string longDatePattern, string shortTimePattern, string longTimePattern)
        {
            // GetCultureInfo returns a cached read-only culture, so the clone is what allows
            // setting patterns. An unknown name throws CultureNotFoundException.
            var culture = (CultureInfo)CultureInfo.GetCultureInfo(cultureName ?? string.Empty).Clone();
            var format = culture.DateTimeFormat;

            if (!string.IsNullOrEmpty(shortDatePattern))
                format.ShortDatePattern = shortDatePattern;
            if (!string.IsNullOrEmpty(longDatePattern))
                format.LongDatePattern = longDatePattern;
            if (!string.IsNullOrEmpty(shortTimePattern))
                format.ShortTimePattern = shortTimePattern;
            if (!string.IsNullOrEmpty(longTimePattern))
                format.LongTimePattern = longTimePattern;

            return culture;
        }
    }
}
