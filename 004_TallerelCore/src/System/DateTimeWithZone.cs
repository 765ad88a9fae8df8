namespace System
{
    /// <summary>
    /// A point in time together with the time zone whose clock shows it: <see cref="LocalTime"/> is the clock time
    /// in <see cref="TimeZone"/>, <see cref="UtcTime"/> the same instant in UTC.
    /// Two values are equal when they name the same instant in the same zone.
    /// </summary>
    [Serializable]
    public struct DateTimeWithZone : IEquatable<DateTimeWithZone>, IComparable<DateTimeWithZone>, IComparable
    {
        /// <summary>
        /// default(DateTimeWithZone) has a null zone; arithmetic throws on it, and equality and
        /// formatting tolerate it.
        /// </summary>
        private readonly DateTime _utcTime;
        private readonly DateTime _localTime;
        private readonly TimeZoneInfo _timeZone;

        /// <summary>
        /// The clock time <paramref name="localTime"/> in <paramref name="timeZone"/>. A value of kind
        /// <see cref="DateTimeKind.Utc"/> is taken as an instant and converted into the zone.
        /// </summary>
        public DateTimeWithZone(DateTime localTime, TimeZoneInfo timeZone)
        {
            _timeZone = timeZone ?? throw new ArgumentNullException(nameof(timeZone));
            if (localTime.Kind == DateTimeKind.Utc)
            {
                _utcTime = localTime;
                _localTime = ZoneConversion.FromUtc(localTime, timeZone);
            }
            else
            {
                _utcTime = ZoneConversion.ToUtc(localTime, timeZone);
                // a clock time inside a gap becomes the time after the gap
                _localTime = ZoneConversion.FromUtc(_utcTime, timeZone);
            }
        }

        /// <summary>
        /// Takes the three values as given: callers must pass a local time that matches utcTime in
        /// timeZone.
        /// </summary>
        private DateTimeWithZone(DateTime utcTime, DateTime localTime, TimeZoneInfo timeZone)
        {
            _utcTime = utcTime;
            _localTime = localTime;
            _timeZone = timeZone;
        }

        /// <summary>The instant <paramref name="utcTime"/> as seen on the clock of <paramref name="timeZone"/>.</summary>
        public static DateTimeWithZone FromUtc(DateTime utcTime, TimeZoneInfo timeZone)
        {
            if (timeZone == null) throw new ArgumentNullException(nameof(timeZone));
            // SpecifyKind relabels without shifting: a Local or Unspecified value is read as UTC
            // as it stands.
            var utc = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            return new DateTimeWithZone(utc, ZoneConversion.FromUtc(utc, timeZone), timeZone);
        }

        /// <summary>Midnight at the start of the current day (<see cref="Tallerel.SystemTime"/>) in the zone.</summary>
        public static DateTimeWithZone StartOfTodayInTimeZone(TimeZoneInfo timeZone)
        {
            return FromUtc(Tallerel.SystemTime.UtcNow(), timeZone).GetDate();
        }

        /// <summary>The clock time in <see cref="TimeZone"/> (kind Utc for a UTC zone, else Unspecified).</summary>
        public DateTime LocalTime => _localTime;

        /// <summary>
        /// Forces kind Utc whatever kind the stored value carries.
        /// </summary>
        public DateTime UtcTime => DateTime.SpecifyKind(_utcTime, DateTimeKind.Utc);

        public TimeZoneInfo TimeZone => _timeZone;

        /// <summary>Midnight of the same day in the same zone.</summary>
        public DateTimeWithZone GetDate() => WithLocalTime(_localTime.Date);

        /// <summary>The last moment of the same day in the same zone.</summary>
        public DateTimeWithZone EndOfDay() => WithLocalTime(_localTime.EndOfDay());

        /// <summary>Moves the clock time by <paramref name="value"/> (wall-clock arithmetic, as a calendar does).</summary>
        public DateTimeWithZone Add(TimeSpan value) => WithLocalTime(_localTime + value);

        public DateTimeWithZone AddMinutes(double value) => Add(TimeSpan.FromMinutes(value));

        public DateTimeWithZone AddHours(double value) => Add(TimeSpan.FromHours(value));

        /// <summary>
        /// Calendar days on the clock: 09:00 plus one day stays 09:00 across a clock change,
        /// although 23 or 25 hours pass.
        /// </summary>
        public DateTimeWithZone AddDays(double value) => WithLocalTime(_localTime.AddDays(value));

        /// <summary>The same instant on the clock of another zone.</summary>
        public DateTimeWithZone ConvertToTimeZone(TimeZoneInfo timeZone) => FromUtc(_utcTime, timeZone);

        /// <summary>
        /// All arithmetic goes through here. The new clock time is read again in the zone, so a
        /// result inside a clock gap moves past it.
        /// </summary>
        private DateTimeWithZone WithLocalTime(DateTime localTime)
        {
            if (_timeZone == null) throw new InvalidOperationException("The value has no time zone.");
            // Marked Unspecified so the constructor reads it as a clock time. For a UTC zone the
            // local time may carry kind Utc, and it must not take the instant path.
            return new DateTimeWithZone(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), _timeZone);
        }

        public bool Equals(DateTimeWithZone other)
        {
            // Ordinal id comparison. Values with no zone equal each other only at the same
            // instant.
            return _utcTime == other._utcTime && string.Equals(_timeZone?.Id, other._timeZone?.Id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) => obj is DateTimeWithZone other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same instant and zone id as Equals, so equal values hash alike.
                return (_utcTime.GetHashCode() * 397) ^ (_timeZone?.Id.GetHashCode() ?? 0);
            }
        }

        /// <summary>Orders by instant.</summary>
        public int CompareTo(DateTimeWithZone other) => _utcTime.CompareTo(other._utcTime);

        /// <summary>
        /// Null sorts first. Ordering ignores the zone, so the same instant in two zones compares
        /// as 0 yet is not Equal.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (!(obj is DateTimeWithZone other)) throw new ArgumentException("Object must be of type DateTimeWithZone.", nameof(obj));
            return CompareTo(other);
        }

        public static bool operator ==(DateTimeWithZone left, DateTimeWithZone right) => left.Equals(right);

        public static bool operator !=(DateTimeWithZone left, DateTimeWithZone right) => !left.Equals(right);

        public static bool operator <(DateTimeWithZone left, DateTimeWithZone right) => left.CompareTo(right) < 0;

        public static bool operator >(DateTimeWithZone left, DateTimeWithZone right) => left.CompareTo(right) > 0;

        public static bool operator <=(DateTimeWithZone left, DateTimeWithZone right) => left.CompareTo(right) <= 0;

        public static bool operator >=(DateTimeWithZone left, DateTimeWithZone right) => left.CompareTo(right) >= 0;

        public override string ToString()
        {
            // Invariant culture keeps the format the same on every machine.
            return _localTime.ToString("yyyy-MM-dd HH:mm:ss", Globalization.CultureInfo.InvariantCulture) +
                   (_timeZone == null ? "" : " (" + _timeZone.Id + ")");
        }
    }
}
