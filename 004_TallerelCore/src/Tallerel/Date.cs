/*
 * A day-only value type wrapping a DateTime pinned to midnight with Unspecified kind, so equality,
 * hashing and ordering all compare whole days. TryParse accepts input in several forms and reduces
 * whatever it reads to its day; ToString always writes the invariant yyyy-MM-dd form.
 */
using System;
using System.Globalization;

namespace Tallerel
{
    /// <summary>A calendar day without time or zone.</summary>
    [Serializable]
    public struct Date : IEquatable<Date>
    {
        private readonly DateTime _value;

        public Date(int year, int month, int day)
        {
            // The Unspecified kind keeps a Date free of any zone, and the DateTime constructor
            // throws ArgumentOutOfRangeException for a day that does not exist.
            _value = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Unspecified);
        }

        /// <summary>The day of <paramref name="dateTime"/> (its time is dropped).</summary>
        public Date(DateTime dateTime) : this(dateTime.Year, dateTime.Month, dateTime.Day)
        {
        }

        /// <summary>Midnight at the start of the day.</summary>
        public DateTime ToDateTime() => _value;

        /// <summary>The last moment of the day.</summary>
        public DateTime ToEndOfDayDateTime() => _value.EndOfDay();

        /// <summary>Reads a date in the culture's forms (short date pattern first) or as yyyy-MM-dd.</summary>
        public static bool TryParse(string value, IFormatProvider provider, out Date date)
        {
            // default(Date) wraps midnight of DateTime.MinValue, and callers get this value
            // whenever parsing fails.
            date = default(Date);
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();
            var format = DateTimeFormatInfo.GetInstance(provider);
            const DateTimeStyles styles = DateTimeStyles.AllowWhiteSpaces;
            // Tried in order: the culture's short date pattern, then invariant yyyy-MM-dd, then
            // the culture's free parsing; e.g. a yyyy-MM-dd string fails the first step under a
            // dd.MM.yyyy culture and succeeds at the second.
            if (DateTime.TryParseExact(value, format.ShortDatePattern, provider, styles, out var parsed) ||
                DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, styles, out parsed) ||
                DateTime.TryParse(value, provider, styles, out parsed))
            {
                // Any time of day the free parse picked up is dropped here.
                date = new Date(parsed);
                return true;
            }

            return false;
        }

        public bool Equals(Date other) => _value == other._value;

        public override bool Equals(object obj) => obj is Date other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public static bool operator ==(Date left, Date right) => left.Equals(right);

        public static bool operator !=(Date left, Date right) => !left.Equals(right);

        public static bool operator <(Date left, Date right) => left._value < right._value;

        public static bool operator >(Date left, Date right) => left._value > right._value;

        /// <summary>yyyy-MM-dd</summary>
        public override string ToString() => _value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
