namespace System
{
    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// Converts the receiver to a DateTime where Kind is set according to the time zone info.
        /// </summary>
        /// <remarks>if the Time zone is UTC Kind is DateTimeKind.Utc. 
        /// If the time zone us the same as the current local time zone Kind is DateTimeKind.Local. 
        /// Otherwise it's DateTimeKind.Unspecified.</remarks>
        public static DateTime ToDateTimeWithKind(this DateTimeOffset dateTime)
        {
            // A zero offset always gives Utc kind, even when the local zone is UTC as well.
            if (dateTime.Offset.Equals(TimeSpan.Zero))
            {
                return dateTime.UtcDateTime;
            }

            // Only the offset is compared, not the zone. Any offset equal to the local offset at
            // that wall-clock time gives Local kind, otherwise Unspecified.
            if (!dateTime.Offset.Equals(TimeZoneInfo.Local.GetUtcOffset(dateTime.DateTime)))
            {
                return dateTime.DateTime;
            }

            return DateTime.SpecifyKind(dateTime.DateTime, DateTimeKind.Local);
        }
    }
}
