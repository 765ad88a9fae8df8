/*
 * Converts EWS appointment times between local and UTC form, and builds participant descriptors
 * from attendees. Time zones are resolved in layers: the private helpers read StartTimeZone or
 * EndTimeZone where the requested server version allows it, fall back to matching the legacy
 * TimeZone string by id or display name, and map the result to a system time zone.
 * GetTimeZoneSafely adds exception handling and a UTC fallback on top of this. The period methods
 * use these lookups to turn Start and End into UTC ranges. Exchange 2007 SP1 is handled separately
 * throughout, and for it the end time is written as local time.
 */
using System;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using QuabeLio.Descriptors;
using ParticipantResponseType = QuabeLio.Descriptors.ParticipantResponseType;

namespace CalteRo
{
    public static class AppointmentExtensions
    {
        /// <summary>
        /// A Start whose Kind is Utc is used as it is; any other Kind is read as wall-clock time in
        /// the resolved start zone. Example: a Start of 09:00 Unspecified in a zone at UTC+2 gives
        /// 07:00 UTC, and that instant is returned paired with the same zone.
        /// </summary>
        public static DateTimeWithZone ZonedStart(this AppointmentBase appointment)
        {
            var startTimeZone = appointment.GetStartTimeZone();
            var startingUtc = appointment.Start.Kind != DateTimeKind.Utc ? 
                TimeZoneInfo.ConvertTimeToUtc(appointment.Start, startTimeZone) : 
                appointment.Start;

            return DateTimeWithZone.FromUtc(startingUtc, startTimeZone);
        }

        /// <summary>
        /// For 2007 SP1 the UTC end is turned into local time in the zone found from the legacy
        /// TimeZone string, and that zone is also assigned to StartTimeZone. For other versions the
        /// UTC value is assigned to End directly.
        /// </summary>
        public static void UpdateEndTime(this AppointmentBase appointment, DateTime endTimeUtc)
        {

            Log.Info(
                Tallerel.Logging.LogEvents.ApplicationLogEvents.UpdateEndTime,
                "Update end time",
                new
                {
                    appointment.Id,
                    appointment.Service.RequestedServerVersion,
                    EndTimeUtc = endTimeUtc,
                    appointment.End
                }
            );

            if (appointment.Service.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1)
            {
                var timeZone = TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName(appointment.TimeZone);
                if (timeZone == null)
                {
                    Log.Info(Tallerel.Logging.LogEvents.ApplicationLogEvents.TimeZoneNotFound, "TimeZone was not found", new
                    {
                        TimeZone = appointment.TimeZone
                    });
                }
                // This is assigned even when the lookup returned null; the miss is only logged
                // above.
                appointment.StartTimeZone = timeZone;

                appointment.End = DateTimeWithZone.FromUtc(endTimeUtc, appointment.StartTimeZone).LocalTime;
            }
            else
            {
                appointment.End = endTimeUtc;
            }
        }

        /// <summary>
        /// Tries StartTimeZone, then EndTimeZone, then the legacy TimeZone string, and falls back
        /// to UTC. The chosen zone is then normalised to a system zone.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneSafely(this AppointmentBase appointment)
        {
            TimeZoneInfo result;
            try
            {
                // Any exception thrown while reading these properties is treated as having no
                // zone, so the next source is tried.
                result = appointment.StartTimeZone ?? appointment.EndTimeZone;
            }
            catch (Exception)
            {
                result = null;
            }

            if (result == null)
            {
                try
                {
                    result = TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName(appointment.TimeZone);
                    if (result == null)
                    {
                        Log.Info(Tallerel.UncategorizedLogEvents.Uncategorized_189, $"Using UTC as appointment time zone as the desired time zone '{appointment.TimeZone}' could be found");
                        result = TimeZoneInfo.Utc;
                    }
                }
                catch (Exception)
                {
                    // If the string lookup itself throws, UTC is used instead of letting the
                    // exception reach the caller.
                    result = TimeZoneInfo.Utc;
                }
            }

            // If this zone has no system match, LookupAppointmentTimeZone turns it into UTC
            // instead of raising TimeZoneNotFoundException.
            return LookupAppointmentTimeZone(result);
        }
        /// <summary>
        /// Needs a non-null zone. Only TimeZoneNotFoundException is caught and logged as UTC; any
        /// other exception from the helper propagates.
        /// </summary>
        private static TimeZoneInfo LookupAppointmentTimeZone(TimeZoneInfo desiredTimeZone)
        {
            if (desiredTimeZone == null)
            {
                throw new ArgumentNullException(nameof (desiredTimeZone));
            }

            try
            {
                return TimeZoneInfoHelper.FindAsSystemTimeZone(desiredTimeZone);
            }
            catch (TimeZoneNotFoundException ex)
            {
                Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_190, $"Using UTC as appointment time zone as the desired time zone '{desiredTimeZone.Id}' could not be found: {ex.Message}", ex);
                return TimeZoneInfo.Utc;
            }
        }

        /// <summary>
        /// The UTC bounds come from GetUtcAppointmentPeriod, which resolves zones without exception
        /// handling. The display zone comes from GetTimeZoneSafely. The two can differ when the
        /// stored zone properties are unreadable.
        /// </summary>
        public static DateTimeRangeWithZone GetAppointmentPeriod(this AppointmentBase appointment)
        {
            var tz = appointment.GetTimeZoneSafely();
            var range = appointment.GetUtcAppointmentPeriod();

            return DateTimeRangeWithZone.FromUtc(range.Start, range.End, tz);
        }

        public static DateTimeRange GetUtcAppointmentPeriod(this AppointmentBase appointment)
        {
            var startTimeZone = appointment.GetStartTimeZone();
            var endTimeZone = appointment.GetEndTimeZone();

            // Start is converted with the start zone and End with the end zone. This matters when
            // an appointment begins and ends in different zones.
            var utcStart = (appointment.Start.Kind != DateTimeKind.Utc ?
                TimeZoneInfo.ConvertTimeToUtc(appointment.Start, startTimeZone) :
                appointment.Start);

            var utcEnd = (appointment.End.Kind != DateTimeKind.Utc ?
                TimeZoneInfo.ConvertTimeToUtc(appointment.End, endTimeZone) :
                appointment.End);

            return new DateTimeRange(utcStart, utcEnd);
        }

        /// <summary>
        /// Maps an EWS attendee onto a ParticipantDescriptor. Exactly one of SmtpAddress and
        /// ExchangeAddress is filled, and Company is always empty.
        /// </summary>
        internal static ParticipantDescriptor CreateParticipantDescriptor(this Attendee attendee)
        {
            var routingType = attendee.RoutingType;
            // A missing routing type counts as SMTP, so the address goes to SmtpAddress. Any other
            // routing type puts it in ExchangeAddress.
            if (string.IsNullOrEmpty(routingType))
            {
                routingType = "SMTP";
            }

            string smtpAddress = null;
            string exchangeAddress = null;

            if (routingType == "SMTP")
            {
                smtpAddress = attendee.Address;
            }
            else
            {
                exchangeAddress = attendee.Address;
            }

            var tempFirstName = string.Empty;
            var tempLastName = string.Empty;
                
            // If the display name cannot be parsed, both name parts stay as empty strings rather
            // than null.
            if (PersonName.TryParse(attendee.Name, out var personNameObject))
            {
                tempFirstName = personNameObject.FirstName;
                tempLastName = personNameObject.LastName;
            }

            var temResponseType = ParticipantResponseType.Unknown;

            if (attendee.ResponseType != null)
            {
                // This cast is by numeric value, so it relies on the two response-type enums
                // sharing the same underlying numbers.
                temResponseType = (ParticipantResponseType) attendee.ResponseType.Value;
            }

            return new ParticipantDescriptor
            {
                SmtpAddress = smtpAddress,
                ExchangeAddress = exchangeAddress,
                Firstname = tempFirstName,
                Lastname = tempLastName,
                Company = "",
                ResponseType = temResponseType
            };
        }

        /// <summary>
        /// Returns the system time zone for the appointment start, or null when neither
        /// StartTimeZone nor the legacy string gives one.
        /// </summary>
        private static TimeZoneInfo GetStartTimeZone(this AppointmentBase appointment)
        {

            TimeZoneInfo timeZone = null;
            // Under 2007 SP1, StartTimeZone is read only if it was actually loaded on the item;
            // for other versions it is always read.
            if (appointment.Service.RequestedServerVersion != ExchangeVersion.Exchange2007_SP1 || appointment.GetLoadedPropertyDefinitions().Contains(AppointmentSchema.StartTimeZone))
            {
                timeZone = appointment.StartTimeZone;
            }

            if (timeZone == null && appointment.TimeZone != null)
            {
                timeZone = TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName(appointment.TimeZone);
            }

            return timeZone != null ? TimeZoneInfoHelper.FindAsSystemTimeZone(timeZone) : null;
        }

        /// <summary>
        /// Under 2007 SP1, or when no EndTimeZone is set, the start zone is reused for the end.
        /// </summary>
        private static TimeZoneInfo GetEndTimeZone(this AppointmentBase appointment)
        {
            if (appointment.Service.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1 || appointment.EndTimeZone == null)
            {
                return appointment.GetStartTimeZone();
            }

            return TimeZoneInfoHelper.FindAsSystemTimeZone(appointment.EndTimeZone);
        }
    }
}
