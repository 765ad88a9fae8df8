/*
 * Reads a Google Calendar API event in the terms the Exchange-based code uses: an EWS EmailAddress
 * for the organizer, a Sensitivity for the visibility, and a UTC DateTimeRange for the period.
 */
using System;
using System.Globalization;
using System.Linq;
using Google.Apis.Calendar.v3.Data;
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.GoogleApps
{
    public static class GoogleAppsEventExtensions
    {
        // Declined by the calendar that was queried (the room)
        public static bool IsDeclined(this Event evt)
        {
            // Self is a nullable bool, so only an attendee explicitly marked as the queried
            // calendar counts. With no attendee list the event is not declined.
            return evt.Attendees != null && evt.Attendees.Any(a => a.Self == true && a.ResponseStatus == "declined");
        }

        public static EmailAddress GetOrganizerEmailAddress(this Event evt)
        {
            return evt.Organizer == null ? new EmailAddress() : new EmailAddress(evt.Organizer.DisplayName, evt.Organizer.Email);
        }

        public static DateTimeRange GetUtcEventPeriod(this Event evt, TimeZoneInfo calendarTimeZone)
        {
            return new DateTimeRange(ToUtc(evt.Start, calendarTimeZone), ToUtc(evt.End, calendarTimeZone));
        }

        public static Sensitivity GetSensitivity(this Event evt)
        {
            // Any other visibility, null included, reads as Normal.
            switch (evt.Visibility)
            {
                case "private":
                    return Sensitivity.Private;
                case "confidential":
                    return Sensitivity.Confidential;
                default:
                    return Sensitivity.Normal;
            }
        }

        // An all-day event's date starts at midnight in the calendar's time zone
        private static DateTime ToUtc(EventDateTime time, TimeZoneInfo calendarTimeZone)
        {
            // A timed event carries DateTime. An all-day event carries only the Date string, which
            // must match yyyy-MM-dd or ParseExact throws, and it then needs a non-null
            // calendarTimeZone.
            if (time.DateTime.HasValue)
            {
                return time.DateTime.Value.ToUniversalTime();
            }
            var date = DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return TimeZoneInfo.ConvertTimeToUtc(date, calendarTimeZone);
        }
    }
}
