namespace System
{
    /// <summary>
    /// Conversions between UTC and a zone's clock time that never throw for the zone's gaps or for values
    /// near <see cref="DateTime.MinValue"/>/<see cref="DateTime.MaxValue"/>.
    /// </summary>
    internal static class ZoneConversion
    {
        /// <summary>Whether the zone's clock always equals UTC.</summary>
        public static bool IsUtc(TimeZoneInfo timeZone)
        {
            return timeZone != null && timeZone.BaseUtcOffset == TimeSpan.Zero && !timeZone.SupportsDaylightSavingTime;
        }

        public static DateTime FromUtc(DateTime utc, TimeZoneInfo timeZone)
        {
            // GetUtcOffset reads an Unspecified value as the zone's own clock time. Marking the
            // value Utc makes it read as UTC.
            utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
            var offset = timeZone.GetUtcOffset(utc);
            var local = AddClamped(utc, offset);
            // Unspecified keeps the result from being taken as the machine's local time. A zone
            // that is always UTC keeps Kind Utc.
            return DateTime.SpecifyKind(local, IsUtc(timeZone) ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }

        /// <summary>
        /// The UTC time of a clock time in the zone. A clock time that the zone skips (the hour lost when summer
        /// time starts) counts as that much after the gap; a clock time that occurs twice counts as standard time.
        /// </summary>
        public static DateTime ToUtc(DateTime local, TimeZoneInfo timeZone)
        {
            // Unspecified makes the zone methods read the value as clock time in this zone.
            local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            TimeSpan offset;
            if (timeZone.IsInvalidTime(local))
            {
                // the offset in force before the gap
                offset = timeZone.GetUtcOffset(local > DateTime.MinValue.AddDays(1) ? local.AddDays(-1) : local);
            }
            else if (timeZone.IsAmbiguousTime(local))
            {
                var offsets = timeZone.GetAmbiguousTimeOffsets(local);
                // The smaller offset is standard time. If 02:30 occurs at +02:00 and again at
                // +01:00, +01:00 is used, which is the later instant.
                offset = offsets[0] < offsets[1] ? offsets[0] : offsets[1];
            }
            else
            {
                offset = timeZone.GetUtcOffset(local);
            }

            return DateTime.SpecifyKind(AddClamped(local, -offset), DateTimeKind.Utc);
        }

        private static DateTime AddClamped(DateTime value, TimeSpan offset)
        {
            // Clamps instead of throwing where the sum would pass the DateTime range, as with
            // MinValue in a zone behind UTC.
            if (offset > TimeSpan.Zero && DateTime.MaxValue - value < offset) return DateTime.MaxValue;
            if (offset < TimeSpan.Zero && value - DateTime.MinValue < offset.Negate()) return DateTime.MinValue;
            return value + offset;
        }
    }
}
