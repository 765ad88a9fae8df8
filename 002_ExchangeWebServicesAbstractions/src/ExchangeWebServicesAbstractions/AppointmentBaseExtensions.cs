using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions.Helpers;
using ExchangeWebServicesAbstractions.Internal;

namespace ExchangeWebServicesAbstractions
{
    public static class AppointmentBaseExtensions
    {
        /// <summary>
        /// Debug text for logging. Missing values print as "&lt;NULL&gt;". The one-line form is
        /// "[Kind: 'subject'|start - end|Seq# n|State=..., OID=..., EwsID=...]".
        /// </summary>
        public static string ToSummary(this AppointmentBase appointment, bool oneline = false)
        {
            var id = appointment.Id.ToDebugString();
            var iCalUid = appointment.ICalUid ?? "<NULL>";
            var objectId = appointment.GetCleanGlobalObjectId() ?? "<NULL>";
            DateTime? recId;
            try
            {
                // false prevents a server rebind. An occurrence start that cannot be determined
                // locally is shown as absent.
                recId = appointment.GetOriginalOccurrenceStartUtc(false);
            }
            catch (InvalidOperationException)
            {
                recId = null;
            }
            var subject = appointment.Subject ?? "<NULL>";
            var start = appointment.Start.ToString("u");
            var end = appointment.End.ToString("u");
            var seq = Convert.ToString(appointment.AppointmentSequenceNumber);
            var state = appointment.GetMeetingStatus().ToString();
            


            // Appointment types not listed leave the kind empty.
            string kind = string.Empty;
            switch (appointment.AppointmentType)
            {
                case AppointmentType.Single: kind = "Single"; break;
                case AppointmentType.RecurringMaster: kind = "RecurrenceMaster"; break;
                case AppointmentType.Occurrence: kind = "Occurrence"; break;
                case AppointmentType.Exception: kind = "ModifiedOccurrence"; break;
            }

            if (oneline)
            {
                var s_recId = recId.HasValue ? ", OrigStartUtc=" + recId.Value.ToString("u") : string.Empty;
                var propInfo = string.Format("State={0}, OID={1}{2}, EwsID={3}", state, objectId, s_recId, id);
                return string.Format("[{0}: '{1}'|{2}|Seq# {3}|{4}]", kind, subject, string.Format("{0} - {1}", start, end), seq, propInfo);
            }
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine("----------------------------------");
                sb.AppendLine("Kind:        " + kind);
                sb.AppendLine("State:       " + state);
                sb.AppendLine("Seq. num:    " + seq);
                sb.AppendLine("Id:          " + id);
                // The object id falls back to ICalUid, so ICalUid is printed only when the two
                // differ.
                if (iCalUid != objectId)
                {
                    sb.AppendLine("ICalUid:     " + iCalUid);
                }

                sb.AppendLine("ObjectId:    " + objectId);
                if (recId.HasValue)
                {
                    sb.AppendLine("Orig. start: " + recId.Value.ToString("u"));
                }

                sb.AppendLine("Subject:     " + subject);
                sb.AppendLine("Start:       " + start);
                sb.AppendLine("End:         " + end);
                sb.AppendLine("----------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Loads (rebinds) this appointment using the same service, ID and the exact and complete set of properties that was used to load this appointment initially.
        /// </summary>
        /// <returns>New instance of <see cref="AppointmentBase"/> with all properties loaded.</returns>
        public static AppointmentBase Reload(this AppointmentBase appointment)
        {
            // Makes a server call and returns a new instance. The original appointment object is
            // not updated.
            return AppointmentBase.Bind(appointment.Service, appointment.Id, appointment.GetRequestedPropertySet());
        }

        /// <summary>
        /// Gets the organizer of the appointment.
        /// </summary>
        /// 
        /// <remarks>
        /// Besides just reading <see cref="AppointmentBase.Organizer"/> property from 
        /// the appointment, this method tries to find the organizer if it is missing, 
        /// using multiple fallbacks.
        /// </remarks>
        public static EmailAddress GetOrganizer(this AppointmentBase appointment)
        {
            var organizer = appointment.Organizer;
            if (organizer != null)
                return organizer;

            // This appointment is NOT a received meeting request.
            // Use the impersonated or authenticated user as the organizer.
            if ( ! (appointment.IsMeetingInvitation() ))
            {
                var impersonatedUser = appointment.Service.ImpersonatedUserId;
                var requiredAttendee = appointment.RequiredAttendees.FirstOrDefault();

                // Secondary ImpersonatedUserId is set.
                if (impersonatedUser != null && impersonatedUser.IdType == ConnectingIdType.SmtpAddress)
                {
                    // The attendee in the required attendee list MIGHT actually be the authenticated user and NOT the organizer.
                    // We need to check that in order to get a valid organizer
                    if (requiredAttendee != null && impersonatedUser.Id.Equals(requiredAttendee.Address, StringComparison.OrdinalIgnoreCase))
                        return GetEmailAddress(requiredAttendee);

                    // Use secondary ImpersonatedUserId as organizer if organizer is not set
                    return new EmailAddress(impersonatedUser.Id);
                }

                // Use attendee as organizer
                if (requiredAttendee != null && requiredAttendee.RoutingType == "SMTP" && !string.IsNullOrEmpty(requiredAttendee.Address))
                    return GetEmailAddress(requiredAttendee);
            }
            else
            // Use first accepted attendee as organizer
            {
                // Attendees are searched in optional, required, then resource order. Only the
                // address is carried over, not the display name.
                var firstAcceptedAttendee = GetAllAttendees(appointment).FirstOrDefault(x => x.ResponseType == MeetingResponseType.Accept);
                if (firstAcceptedAttendee != null && firstAcceptedAttendee.RoutingType == "SMTP" && !string.IsNullOrEmpty(firstAcceptedAttendee.Address))
                    return new EmailAddress(firstAcceptedAttendee.Address);
            }

            // Return null as a final fallback
            return organizer;
        }

        /// <summary>
        /// Gets the clean global object id (hex string) for this appointment.
        /// </summary>
        /// <remarks>If this appointment has not yet been sent to any recipients, the CleanGlobalObjectId extended property has not been calculated, and the ICalUid is returned instead.</remarks>
        public static string GetCleanGlobalObjectId(this AppointmentBase appointment)
        {
            return appointment.GetCleanGlobalObjectId(true);
        }

        /// <summary>
        /// Gets the clean global object id (hex string) for this appointment.
        /// </summary>
        /// <remarks>If this appointment has not yet been sent to any recipients, the CleanGlobalObjectId extended property has not been calculated.
        /// In this case the ICalUid will be returned as a fallback, if <paramref name="useICalUidAsFallback"/> is true. 
        /// If <paramref name="useICalUidAsFallback"/> is false, an exception will be thrown instead.
        /// </remarks>
        public static string GetCleanGlobalObjectId(this AppointmentBase appointment, bool useICalUidAsFallback)
        {
            // The extended property is found only if it was part of the property set used to load
            // the appointment. The bytes become an upper-case hex string.
            var objectIdProperty = appointment.ExtendedProperties.FirstOrDefault(p => p.PropertyDefinition == ExtendedProperties.PidLidCleanGlobalObjectId);
            if (objectIdProperty != null)
            {
                return Utils.ConvertFromBytes((byte[])objectIdProperty.Value).ToUpperInvariant();
            }

            if (useICalUidAsFallback)
            {
                return appointment.ICalUid;
            }

            throw new ServiceObjectPropertyException(ExtendedProperties.PidLidCleanGlobalObjectId);
        }

        /// <summary>
        /// Gets the original time of the recurrence instance in UTC.
        /// </summary>
        public static DateTime? GetOriginalOccurrenceStartUtc(this AppointmentBase appointment, bool rebindIfMissing = true)
        {
            // Determine if appointment is recurring
            bool isRecurring = appointment.GetIsRecurringSafely();

            // Use the recurrence id of the appointment if present
            if (appointment.ICalRecurrenceId.HasValue)
                return appointment.ICalRecurrenceId.Value;          

            // Series and orphan has no recurrence id
            if (!isRecurring || appointment.AppointmentType == AppointmentType.RecurringMaster)
                return null;

            // Must be Occurrence. This mostly works with the exception of changed occurrences,
            // in which case we rebind the appointment.
            if (appointment.AppointmentType == AppointmentType.Occurrence)
                return appointment.Start.ToUniversalTime(); 

            // Rebinds at most once, because the recursive call passes false.
            if (rebindIfMissing)
            {
                // This will do a rebind. If the original occurrence start still cannot be determined
                // we fallback using called with 'rebindIfMissing' parameter false
                appointment = appointment.Reload();
                return appointment.GetOriginalOccurrenceStartUtc(false);
            }

            // If appointment is orphaned, we always return the start time (Orphaned always has no recurrence ID - missing everything basically)
            if (appointment.IsOrphaned())
                return appointment.Start.ToUniversalTime();

            // It's neither a series nor an exception. it's either a single or an orphanded recurrence.                
            if (appointment.AppointmentType == AppointmentType.Single)
                return null;

            // Exception (A modified Occurrence) or maybe a weird/buggy orphaned recurrence.
            var error =
                "Cannot determine OriginalOccurrenceStartTime for [" +
                appointment.AppointmentType + ": '" + (appointment.Subject ?? "<NULL>") + "', EwsID=" + appointment.Id.ToDebugString() + "]. " +
                "Use AppointmentBase.Bind directly to load the appointment.";

            // Reached when the item is still an exception without a recurrence id after rebinding,
            // or when it was called with rebindIfMissing false.
            throw new InvalidOperationException(error);
        }

        public static MeetingStatus GetMeetingStatus(this AppointmentBase appointment)
        {
            // Reinterprets the raw AppointmentState value as MeetingStatus.
            return (MeetingStatus)appointment.AppointmentState;
        }

        public static bool IsMeetingInvitation(this AppointmentBase appointment)
        {
            return appointment.GetMeetingStatus() == MeetingStatus.MeetingReceived
                || appointment.GetMeetingStatus() == MeetingStatus.MeetingReceivedAndCanceled;
        }

        public static bool IsCancelled(this AppointmentBase appointment)
        {
            return appointment.GetMeetingStatus() == MeetingStatus.MeetingCanceled
                || appointment.GetMeetingStatus() == MeetingStatus.MeetingReceivedAndCanceled;
        }

        /// <summary>
        /// Gets the subject of this appointment, possibly removing uneeded prefix.
        /// </summary>
        /// <param name="preventEmptySubject">If the resulting subject is null or prefixed with no subbject, the organizer name is used instead</param>
        /// <returns></returns>
        public static string GetSubject(this AppointmentBase appointment, bool preventEmptySubject = false)
        {
            // Removes the organizer name when the subject starts with it, using a
            // culture-sensitive, case-sensitive prefix match. Subject "Room Owner Planning" with
            // organizer name "Room Owner" gives "Planning". The match is not word-based: name
            // "Ann" turns "Annual review" into "ual review". With a null name only leading
            // whitespace is trimmed.
            string subject = appointment.Subject ?? string.Empty;
            var org = appointment.GetOrganizer();
            if (org != null)
            {
                string orgName = org.Name ?? string.Empty;
                if (subject.StartsWith(orgName))
                    subject = subject.Substring(orgName.Length).TrimStart();

                if (preventEmptySubject && string.IsNullOrWhiteSpace(subject))
                    subject = orgName;
                    
            }

            return subject;
        }

        /// <summary>
        /// Extracts all attendees, resources, and optional attendees, trying to ensure there are no duplicates
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns>A new collection including all attendees</returns>
        public static AttendeeCollection GetAllAttendees(this AppointmentBase appointment)
        {
            // Union keeps first occurrences in optional, required, then resource order. Distinct
            // then removes attendees with the same address under AddressEqualityComparer.
            var attendees = TypeFactory.CreateInstance<AttendeeCollection>();
            foreach (var att in
                appointment.OptionalAttendees.Union(appointment.RequiredAttendees).Union(appointment.Resources).Distinct(AttendeeEqualityComparer.AddressEqualityComparer))
            {
                attendees.Add(att);
            }

            return attendees;
        }

        public static bool InviteRequiredAttendee(this AppointmentBase appointment, Attendee attendee)
        {
            return InviteAttendee(appointment, attendee, false);
        }

        public static bool InviteResource(this AppointmentBase appointment, Attendee resourceAttendee)
        {
            return InviteAttendee(appointment, resourceAttendee, true);
        }

        public static bool InviteAttendee(this AppointmentBase appointment, Attendee attendee, bool isResource)
        {
            if (attendee == null) throw new ArgumentNullException("attendee");

            // The address match ignores case. attendee.Address must not be null.
            if (!appointment.GetAllAttendees().Any(x => attendee.Address.Equals(
                x.Address, StringComparison.OrdinalIgnoreCase)))
            {
                (isResource ? appointment.Resources : appointment.RequiredAttendees).Add(attendee);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether a specific appointment is recurring.
        /// </summary>
        public static bool IsRecurrence(this AppointmentBase appointment)
        {
            // A series master counts as recurring even when IsRecurring is not loaded.
            return appointment.GetIsRecurringSafely() || appointment.AppointmentType == AppointmentType.RecurringMaster;
        }

        /// <summary>
        /// Determine if a series of appointments recur indefinitely.
        /// </summary>
        /// <remarks>Returns false if 'appointment' argument is null or if <see cref="IsRecurrence"/> is false.</remarks>
        public static bool IsRecurringIndefinitely(this AppointmentBase appointment)
        {
            if (appointment == null) return false;
            if (!appointment.IsRecurrence()) return false;

            try
            {
                return appointment.Recurrence.HasEnd == false;
            }
            catch (Exception) 
            {
                // HasEnd seems to throw a null reference exception in some cases.
                // In fact, looks into the raw Exchange XML seems to just omit the RecurringPattern element if it's not present.
                // So it throws a null reference exception when EWS API tries to map SimpleRecurringPattern / AdvancedRecurringPattern
                //
                // For now this fix seems good to solve the issue.
                
                return false;
            }
        }

        /// <summary>
        /// Determine if this appointment is an orphanded cancelled series part.
        /// </summary>
        public static bool IsOrphaned(this AppointmentBase appointment)
        {
            // An orphan is always appointment type Single,
            // And has been a meeting at some point in it's past (Meeting invitation or cancelled meeting)
            // And is always recurring
            return appointment.IsMeetingInvitation() && appointment.AppointmentType == AppointmentType.Single && appointment.GetIsRecurringSafely();
        }

        /// <summary>
        /// Determine if this appointment is an occurrence or exception
        /// </summary>
        public static bool IsOccurrence(this AppointmentBase appointment)
        {
            return appointment.AppointmentType == AppointmentType.Occurrence || appointment.AppointmentType == AppointmentType.Exception;
        }

        public static bool RemoveAttendee(this AppointmentBase appointment, Attendee attendee)
        {
            // Removes the attendee from all three lists. Returns true if it was removed from any
            // of them.
            var removed = appointment.OptionalAttendees.Remove(attendee);
            if (appointment.RequiredAttendees.Remove(attendee))
                removed = true;

            if (appointment.Resources.Remove(attendee))
                removed = true;

            return removed;
        }

        /// <summary>
        /// Gets the address of the organizer of the appointment.
        /// </summary>
        /// <returns>Returns the address, otherwise null</returns>
        public static string GetOrganizerAddress(this AppointmentBase appointment)
        {
            var org = appointment.GetOrganizer();
            if (org == null) return null;
            return org.Address;
        }

        public static EmailAddress GetEmailAddress(this Attendee attendee)
        {
            // Even if attendee types are always 'SMTP', to make email addresses easier to work with, a fallback is present for valid email formats
            var routingType = attendee.RoutingType ?? "SMTP";
            return new EmailAddress(attendee.Name, attendee.Address, routingType);
        }

        /// <summary>
        /// Avoids the exception thrown when IsRecurring was not loaded. The fallback treats every
        /// non-Single type, or any item with a recurrence id, as recurring.
        /// </summary>
        private static bool GetIsRecurringSafely(this AppointmentBase appointment)
        {
            bool value;
            // Use IsRecurring if it has been loaded.
            if (!appointment.TryGetProperty(AppointmentSchema.IsRecurring, out value))
            {
                // Otherwise fall back on the appointment type and the recurrence id.
                
                value = 
                    appointment.AppointmentType != AppointmentType.Single || 
                    appointment.ICalRecurrenceId != null;
            }
            return value;
        }
    }
}
