using System.Globalization;

namespace System
{
    public static class DateTimeExtensions
    {
        /// <summary>The earliest date that SQL Server's <c>datetime</c> can store (1753-01-01).</summary>
        public static DateTime MinDate => new DateTime(1753, 1, 1);

        /// <summary>Midnight at the start of the value's day (same kind).</summary>
        public static DateTime StartOfDay(this DateTime value) => value.Date;

        /// <summary>The last moment (one tick before midnight) of the value's day (same kind).</summary>
        public static DateTime EndOfDay(this DateTime value) => value.Date.AddDays(1).AddTicks(-1);

        /// <summary>The same day at the given time of day (same kind).</summary>
        public static DateTime SetTime(this DateTime value, int hours, int minutes, int seconds = 0, int milliseconds = 0)
        {
            return new DateTime(value.Year, value.Month, value.Day, hours, minutes, seconds, milliseconds, value.Kind);
        }

        /// <summary>Rounds to the nearest quarter of an hour; half-way rounds up (10:07:30 gives 10:15).</summary>
        public static DateTime RoundToNearestQuarterHour(this DateTime value)
        {
            var quarter = TimeSpan.FromMinutes(15).Ticks;
            // Adding half a quarter before the integer division makes halves round up: 10:07:30
            // plus 7:30 is 10:15, which stays 10:15.
            var ticks = (value.Ticks + quarter / 2) / quarter * quarter;
            // Rounding up near DateTime.MaxValue can pass the largest tick count, which the
            // constructor rejects. The result is clamped to MaxValue, which is not on a quarter.
            return new DateTime(Math.Min(ticks, DateTime.MaxValue.Ticks), value.Kind);
        }

        /// <summary>Rounds down to the quarter of an hour (10:14 gives 10:00).</summary>
        public static DateTime RoundToLowestQuarterHour(this DateTime value)
        {
            return Truncate(value, TimeSpan.FromMinutes(15));
        }

        /// <summary>
        /// Cuts the value down to the unit named by <paramref name="precision"/>: <c>Days</c>, <c>Hours</c>,
        /// <c>Minutes</c>, <c>Seconds</c> or <c>Milliseconds</c> (the member name of any enum, e.g. the EWS
        /// <c>DateTimePrecision</c>); <c>Default</c> leaves the value as it is.
        /// </summary>
        public static DateTime Precision(this DateTime value, Enum precision)
        {
            if (precision == null) throw new ArgumentNullException(nameof(precision));

            // Matches on the member name only, so any enum with these names works. A value with no
            // name formats as a number and falls to the default case.
            switch (precision.ToString())
            {
                case "Default":
                    return value;
                case "Days":
                    return value.Date;
                case "Hours":
                    return Truncate(value, TimeSpan.FromHours(1));
                case "Minutes":
                    return Truncate(value, TimeSpan.FromMinutes(1));
                case "Seconds":
                    return Truncate(value, TimeSpan.FromSeconds(1));
                case "Milliseconds":
                    return Truncate(value, TimeSpan.FromMilliseconds(1));
                default:
                    throw new ArgumentException("Unknown precision: " + precision, nameof(precision));
            }
        }

        /// <summary>
        /// "just now", "5 minutes ago", "3 days ago", "in 2 hours"... measured from <see cref="Tallerel.SystemTime"/>
        /// (a value of kind Utc against UTC now, any other against local now).
        /// </summary>
        public static string PrintTimeAgo(this DateTime value)
        {
            // The Kind picks which "now" to compare with. A Local value is compared with local
            // now, the same as Unspecified.
            var now = value.Kind == DateTimeKind.Utc ? Tallerel.SystemTime.UtcNow() : Tallerel.SystemTime.Now;
            var difference = now - value;
            var inFuture = difference < TimeSpan.Zero;
            if (inFuture) difference = difference.Negate();

            string amount;
            // Under one minute, in the past or the future, is always "just now"; every later
            // branch therefore counts at least 1.
            if (difference.TotalMinutes < 1) return "just now";
            // Months are taken as 30 days and years as 365: 59 days gives "1 month", 400 days "1
            // year".
            if (difference.TotalHours < 1) amount = Count((int)difference.TotalMinutes, "minute");
            else if (difference.TotalDays < 1) amount = Count((int)difference.TotalHours, "hour");
            else if (difference.TotalDays < 30) amount = Count((int)difference.TotalDays, "day");
            else if (difference.TotalDays < 365) amount = Count((int)(difference.TotalDays / 30), "month");
            else amount = Count((int)(difference.TotalDays / 365), "year");

            return inFuture ? "in " + amount : amount + " ago";
        }

        private static string Count(int number, string unit)
        {
            // Invariant culture keeps the digits fixed. Only exactly 1 drops the plural "s".
            return number.ToString(CultureInfo.InvariantCulture) + " " + unit + (number == 1 ? "" : "s");
        }

        private static DateTime Truncate(DateTime value, TimeSpan unit)
        {
            // Ticks count from midnight of 0001-01-01, and every unit used here divides a day
            // evenly, so cutting ticks lands on clock boundaries: 10:14 with 15 minutes gives
            // 10:00.
            return new DateTime(value.Ticks - value.Ticks % unit.Ticks, value.Kind);
        }
    }
}
