using System;
using System.Globalization;

namespace Tallerel
{
    /// <summary>A calendar day without time or zone.</summary>
    [Serializable]
    public struct Date : IEquatable<Date>, IComparable<Date>, IComparable
    {
        private readonly DateTime _value;

        public Date(int year, int month, int day)
        {
            _value = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Unspecified);
        }

        /// <summary>The day of <paramref name="dateTime"/> (its time is dropped).</summary>
        public Date(DateTime dateTime) : this(dateTime.Year, dateTime.Month, dateTime.Day)
        {
        }

        /// <summary>Today in the machine's local zone (<see cref="SystemTime.Now"/>).</summary>
        public static Date Today => new Date(SystemTime.Now);

        public int Year => _value.Year;

        public int Month => _value.Month;

        public int Day => _value.Day;

        public DayOfWeek DayOfWeek => _value.DayOfWeek;

        /// <summary>Midnight at the start of the day.</summary>
        public DateTime ToDateTime() => _value;

        /// <summary>The last moment of the day.</summary>
        public DateTime ToEndOfDayDateTime() => _value.EndOfDay();

        public Date AddDays(int days) => new Date(_value.AddDays(days));

        /// <summary>Reads a date in the culture's forms (short date pattern first) or as yyyy-MM-dd.</summary>
        public static bool TryParse(string value, IFormatProvider provider, out Date date)
        {
            date = default(Date);
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();
            var format = DateTimeFormatInfo.GetInstance(provider);
            const DateTimeStyles styles = DateTimeStyles.AllowWhiteSpaces;
            if (DateTime.TryParseExact(value, format.ShortDatePattern, provider, styles, out var parsed) ||
                DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, styles, out parsed) ||
                DateTime.TryParse(value, provider, styles, out parsed))
            {
                date = new Date(parsed);
                return true;
            }

            return false;
        }

        public bool Equals(Date other) => _value == other._value;

        public override bool Equals(object obj) => obj is Date other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public int CompareTo(Date other) => _value.CompareTo(other._value);

        int IComparable.CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (!(obj is Date other)) throw new ArgumentException("Object must be of type Date.", nameof(obj));
            return CompareTo(other);
        }

        public static bool operator ==(Date left, Date right) => left.Equals(right);

        public static bool operator !=(Date left, Date right) => !left.Equals(right);

        public static bool operator <(Date left, Date right) => left._value < right._value;

        public static bool operator >(Date left, Date right) => left._value > right._value;

        public static bool operator <=(Date left, Date right) => left._value <= right._value;

        public static bool operator >=(Date left, Date right) => left._value >= right._value;

        /// <summary>yyyy-MM-dd</summary>
        public override string ToString() => _value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
