/*
 * Holds a date format string and a time format string as one pair that is read-only from outside.
 * The constructor rejects null for either string but accepts empty strings.
 */
using System;

namespace RoomMate.Web.Domain
{
    public class DateTimeFormat
    {
        public DateTimeFormat(string dateFormat, string timeFormat)
        {
            if (dateFormat == null) throw new ArgumentNullException(nameof(dateFormat));
            if (timeFormat == null) throw new ArgumentNullException(nameof(timeFormat));

            DateFormat = dateFormat;
            TimeFormat = timeFormat;
        }

        public string DateFormat { get; private set; }
        public string TimeFormat { get; private set; }
    }
}
