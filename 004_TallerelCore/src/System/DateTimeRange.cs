using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace System
{
    /// <summary>
    /// A period between two points in time. <see cref="Start"/> belongs to the range, <see cref="End"/> does not
    /// (a meeting from 10:00 to 11:00 and one from 11:00 to 12:00 do not overlap).
    /// The range does not know the zone of its values: callers keep both either in UTC or in one local zone.
    /// As JSON it is <c>{"Start": ..., "End": ...}</c>.
    /// </summary>
    [Serializable]
    public class DateTimeRange : IEquatable<DateTimeRange>
    {
        /// <summary>The range that stands for "no period" (both ends at <see cref="DateTime.MinValue"/>).</summary>
        public static readonly DateTimeRange EMPTY = new DateTimeRange(DateTime.MinValue, DateTime.MinValue);

        /// <summary>
        /// Creates the range. An end before the start is allowed: such a range has a negative
        /// <see cref="Duration"/>, includes nothing and overlaps nothing.
        /// </summary>
        public DateTimeRange(DateTime start, DateTime end)
        {
            // No check on order: a reversed range is kept as given.
            Start = start;
            End = end;
        }

        public DateTime Start { get; }

        public DateTime End { get; }

        /// <summary>The length of the range in minutes.</summary>
        [JsonIgnore]
        public double Duration => DurationTimeSpan.TotalMinutes;

        [JsonIgnore]
        public TimeSpan DurationTimeSpan => End - Start;

        /// <summary>
        /// Zero-length and reversed ranges are both empty; EMPTY is one of them.
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty => End <= Start;

        /// <summary>Whether <paramref name="value"/> lies in [Start, End).</summary>
        public bool Includes(DateTime value)
        {
            return Start <= value && value < End;
        }

        /// <summary>Whether the whole of <paramref name="range"/> lies within this range.</summary>
        public bool Includes(DateTimeRange range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            // The last test keeps a reversed range from counting as included just because its ends
            // lie inside.
            return Start <= range.Start && range.End <= End && range.Start <= range.End;
        }

        /// <summary>Whether the two ranges share some time; ranges that only touch do not overlap.</summary>
        public bool Overlaps(DateTimeRange range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            // The empty checks matter for zero-length ranges: 10:30 to 10:30 passes the first two
            // tests against 10:00 to 11:00 but shares no time.
            return Start < range.End && range.Start < End && !IsEmpty && !range.IsEmpty;
        }

        /// <summary>
        /// Cuts the range into consecutive pieces of at most <paramref name="maxDays"/> days each
        /// (the last piece may be shorter). An empty range gives itself.
        /// </summary>
        public IEnumerable<DateTimeRange> Split(int maxDays)
        {
            if (maxDays <= 0) throw new ArgumentOutOfRangeException(nameof(maxDays), "The number of days must be positive.");

            // The loop would give nothing for an empty range; callers always get at least one
            // piece.
            if (IsEmpty)
            {
                yield return this;
                yield break;
            }

            var pieceLength = TimeSpan.FromDays(maxDays);
            var pieceStart = Start;
            while (pieceStart < End)
            {
                // Cuts full pieces while more than maxDays remain: 10 days with maxDays 3 gives 3,
                // 3, 3 and 1 days.
                var pieceEnd = End - pieceStart > pieceLength ? pieceStart + pieceLength : End;
                yield return new DateTimeRange(pieceStart, pieceEnd);
                pieceStart = pieceEnd;
            }
        }

        /// <summary>
        /// The calendar days that the range touches, in order. An end at exactly midnight does not add its day
        /// (10:00 to 00:00 the next day is one day).
        /// </summary>
        public IList<DateTime> GetDayList()
        {
            var days = new List<DateTime>();
            // End > Start keeps a zero-length range at midnight from losing its only day: 10:00 to
            // 00:00 next day ends on the start date.
            var lastDay = End > Start && End.TimeOfDay == TimeSpan.Zero ? End.Date.AddDays(-1) : End.Date;
            for (var day = Start.Date; day <= lastDay; day = day.AddDays(1))
            {
                days.Add(day);
            }

            // A reversed range spanning days yields nothing from the loop, so it still reports its
            // start day.
            if (days.Count == 0)
            {
                days.Add(Start.Date);
            }

            return days;
        }

        /// <summary>"2024-03-01 10:00 - 11:00", or with both dates where the range spans days.</summary>
        public string ToTimeString()
        {
            // A range inside one day shows the end as a time only.
            var endFormat = GetDayList().Count > 1 ? "yyyy-MM-dd HH:mm" : "HH:mm";
            return Start.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " - " +
                   End.ToString(endFormat, CultureInfo.InvariantCulture);
        }

        public bool Equals(DateTimeRange other)
        {
            // DateTime equality compares ticks and ignores Kind, so a Utc and an Unspecified range
            // with the same ticks are equal.
            return !(other is null) && Start == other.Start && End == other.End;
        }

        public override bool Equals(object obj) => Equals(obj as DateTimeRange);

        public override int GetHashCode()
        {
            unchecked
            {
                return (Start.GetHashCode() * 397) ^ End.GetHashCode();
            }
        }

        public static bool operator ==(DateTimeRange left, DateTimeRange right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(DateTimeRange left, DateTimeRange right) => !(left == right);

        public override string ToString() => ToTimeString();
    }
}
