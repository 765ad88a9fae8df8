using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace System
{
    /// <summary>
    /// A period in one time zone: <see cref="Start"/>/<see cref="End"/> are clock times in <see cref="TimeZoneInfo"/>,
    /// <see cref="StartUtc"/>/<see cref="EndUtc"/> the same instants in UTC. As JSON it is written with all of these
    /// and read back from <c>StartUtc</c>, <c>EndUtc</c> and <c>TimeZoneId</c>.
    /// </summary>
    [Serializable]
    public class DateTimeRangeWithZone : IEquatable<DateTimeRangeWithZone>
    {
        private readonly DateTimeWithZone _start;
        private readonly DateTimeWithZone _end;

        /// <summary>The period between two zoned times; the end is shown in the zone of the start.</summary>
        public DateTimeRangeWithZone(DateTimeWithZone start, DateTimeWithZone end)
        {
            // A zone can be null only for a default(DateTimeWithZone), since its constructors
            // require one.
            if (start.TimeZone == null) throw new ArgumentException("The start has no time zone.", nameof(start));
            if (end.TimeZone == null) throw new ArgumentException("The end has no time zone.", nameof(end));

            _start = start;
            // The end is moved into the start's zone so that Start and End are clock times of one
            // zone. The instant stays the same.
            _end = end.TimeZone.Id == start.TimeZone.Id ? end : end.ConvertToTimeZone(start.TimeZone);
        }

        /// <summary>The period between two clock times of <paramref name="timeZone"/>.</summary>
        public DateTimeRangeWithZone(DateTime start, DateTime end, TimeZoneInfo timeZone)
            : this(new DateTimeWithZone(start, timeZone), new DateTimeWithZone(end, timeZone))
        {
        }

        /// <summary>A range of clock times of <paramref name="timeZone"/> (e.g. a UTC range with <see cref="System.TimeZoneInfo.Utc"/>).</summary>
        public DateTimeRangeWithZone(DateTimeRange range, TimeZoneInfo timeZone)
            : this(CheckRange(range).Start, range.End, timeZone)
        {
        }

        /// <summary>
        /// JSON reads the values back by parameter name from StartUtc, EndUtc and TimeZoneId. A
        /// missing or empty id gives UTC.
        /// </summary>
        [JsonConstructor]
        private DateTimeRangeWithZone(DateTime startUtc, DateTime endUtc, string timeZoneId)
            : this(DateTimeWithZone.FromUtc(startUtc, FindZone(timeZoneId)), DateTimeWithZone.FromUtc(endUtc, FindZone(timeZoneId)))
        {
        }

        /// <summary>The period between two UTC instants, shown in <paramref name="timeZone"/>.</summary>
        public static DateTimeRangeWithZone FromUtc(DateTime startUtc, DateTime endUtc, TimeZoneInfo timeZone)
        {
            // FromUtc treats both values as UTC instants whatever their Kind.
            return new DateTimeRangeWithZone(DateTimeWithZone.FromUtc(startUtc, timeZone), DateTimeWithZone.FromUtc(endUtc, timeZone));
        }

        [JsonIgnore]
        public DateTimeWithZone ZonedStart => _start;

        [JsonIgnore]
        public DateTimeWithZone ZonedEnd => _end;

        /// <summary>The clock time of the start in <see cref="TimeZoneInfo"/>.</summary>
        public DateTime Start => _start.LocalTime;

        /// <summary>The clock time of the end in <see cref="TimeZoneInfo"/>.</summary>
        public DateTime End => _end.LocalTime;

        public DateTime StartUtc => _start.UtcTime;

        public DateTime EndUtc => _end.UtcTime;

        [JsonIgnore]
        public TimeZoneInfo TimeZoneInfo => _start.TimeZone;

        public string TimeZoneId => TimeZoneInfo.Id;

        /// <summary>The length in whole minutes.</summary>
        [JsonIgnore]
        public int Duration => (int)DurationTimeSpan.TotalMinutes;

        /// <summary>The time that passes between start and end.</summary>
        [JsonIgnore]
        public TimeSpan DurationTimeSpan => EndUtc - StartUtc;

        /// <summary>The same instants shown in another zone.</summary>
        public DateTimeRangeWithZone ConvertToTimeZone(TimeZoneInfo timeZone)
        {
            return new DateTimeRangeWithZone(_start.ConvertToTimeZone(timeZone), _end.ConvertToTimeZone(timeZone));
        }

        /// <summary>The clock times in the range's own zone.</summary>
        public DateTimeRange ToLocalRange() => new DateTimeRange(Start, End);

        public DateTimeRange ToUtcRange() => new DateTimeRange(StartUtc, EndUtc);

        /// <summary>
        /// Whether the time lies in [start, end): a value of kind <see cref="DateTimeKind.Utc"/> is compared as an
        /// instant, any other as a clock time of the range's zone.
        /// </summary>
        public bool Includes(DateTime value)
        {
            // Both Local and Unspecified values are compared as clock times of this range's zone,
            // not converted.
            return value.Kind == DateTimeKind.Utc ? ToUtcRange().Includes(value) : ToLocalRange().Includes(value);
        }

        /// <summary>
        /// Compared as an instant, so the zone of value does not matter.
        /// </summary>
        public bool Includes(DateTimeWithZone value) => ToUtcRange().Includes(value.UtcTime);

        public bool Overlaps(DateTimeRangeWithZone other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Compared in UTC, so ranges in different zones, or across a clock change, compare by
            // the real instants.
            return ToUtcRange().Overlaps(other.ToUtcRange());
        }

        /// <summary>The days of the zone's calendar that the range touches (see <see cref="DateTimeRange.GetDayList"/>).</summary>
        public IList<DateTime> GetDayList() => ToLocalRange().GetDayList();

        /// <summary>Whether the range touches more than one day of the zone's calendar.</summary>
        public bool SpansDays() => GetDayList().Count > 1;

        /// <summary>"2024-03-01 10:00 - 11:00" in the range's zone (both dates where it spans days).</summary>
        public string ToTimeString() => ToLocalRange().ToTimeString();

        /// <summary>"10:00 - 11:00" with the short time pattern of <paramref name="culture"/>.</summary>
        public string ToJustTimeString(CultureInfo culture)
        {
            return ToJustStartTimeString(culture) + " - " + ToJustEndTimeString(culture);
        }

        /// <summary>
        /// Start is the clock time in this range's zone, not in the culture's.
        /// </summary>
        public string ToJustStartTimeString(CultureInfo culture) => Tallerel.SystemTime.GetTime(Start, culture);

        public string ToJustEndTimeString(CultureInfo culture) => Tallerel.SystemTime.GetTime(End, culture);

        private static DateTimeRange CheckRange(DateTimeRange range)
        {
            return range ?? throw new ArgumentNullException(nameof(range));
        }

        private static TimeZoneInfo FindZone(string timeZoneId)
        {
            return string.IsNullOrEmpty(timeZoneId) ? TimeZoneInfo.Utc : Tallerel.TimeZoneInfoHelper.FindSystemTimeZoneById(timeZoneId);
        }

        public bool Equals(DateTimeRangeWithZone other)
        {
            // Equality also compares zone ids: the same instants shown in two zones are not equal.
            return !(other is null) && _start == other._start && _end == other._end;
        }

        public override bool Equals(object obj) => Equals(obj as DateTimeRangeWithZone);

        public override int GetHashCode()
        {
            unchecked
            {
                return (_start.GetHashCode() * 397) ^ _end.GetHashCode();
            }
        }

        public static bool operator ==(DateTimeRangeWithZone left, DateTimeRangeWithZone right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(DateTimeRangeWithZone left, DateTimeRangeWithZone right) => !(left == right);

        public override string ToString() => ToTimeString() + " (" + TimeZoneId + ")";
    }
}
