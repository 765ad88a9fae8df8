/*
 * Describes a calendar appointment as an identity plus a shared definition, and answers reads of
 * subject, period, participants and sequence number from one of two places. A single appointment
 * or a master reads from that definition. An occurrence of a recurring series reads through the
 * RecurrenceDescriptor, which looks for an exception whose original start matches the Id's
 * OriginalOccurrenceStartTime. Occurrences built by
 * AppointmentOccurrenceDescriptor.AsAppointmentDescriptor share the master's Definition and
 * Recurrence, so only Id and IsOccurrence tell them apart.
 */
using System;

namespace QuabeLio.Descriptors
{
    public interface IAppointmentData
    {
        string Subject { get; }
        DateTimeRangeWithZone Period { get; }
        bool IsPublic { get; }
        ParticipantDescriptor[] Participants { get; }
        bool IsDeleted { get; }
        int? SequenceNumber { get; }
        AppointmentId GetAppointmentId(AppointmentDescriptor descriptor);
    }

    [Serializable]
    public class AppointmentDescriptor : IAppointmentData
    {
        public AppointmentId Id { get; set; }

        public AppointmentDefinition Definition { get; set; }
        public RecurrenceDescriptor Recurrence { get; set; }
        public ParticipantDescriptor Owner { get; set; }

        /// <summary>
        /// True for a recurring master and for its occurrences, since occurrences carry the
        /// master's Recurrence.
        /// </summary>
        public bool IsRecurring
        {
            get { return Recurrence != null; }
        }

        /// <summary>
        /// Always read from Definition, even for an occurrence, so an exception cannot change
        /// visibility here; Definition must be set.
        /// </summary>
        public bool IsPublic
        {
            get { return Definition.IsPublic; }
        }

        public bool IsDeleted { get; set; }
        public bool IsOccurrence { get; set; }
        public string ParentEntryId { get; set; }

        public bool IsMeetingInvitation { get; set; }
        public bool IsInferred { get; set; }

        /// <summary>
        /// Id must be set for this getter to run. Subject, Period and Participants use the same
        /// three-part test, which sends single appointments, masters and occurrences without a
        /// start time to Definition.
        /// </summary>
        public int? SequenceNumber
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue || !IsOccurrence
                    || Recurrence == null)
                {
                    return Definition.SequenceNumber;
                }

                return Recurrence.GetSequenceNumber(Id.OriginalOccurrenceStartTime.Value, Definition);
            }
        }



        /// <summary>
        /// The Subject of this occurrence.
        /// </summary>
        public string Subject
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue
                    || !IsOccurrence
                    || Recurrence == null)
                {
                    return Definition.Subject;
                }

                return Recurrence.GetSubject(Id.OriginalOccurrenceStartTime.Value, Definition);
            }
        }

        /// <summary>
        /// The Period of this occurrence.
        /// </summary>
        public DateTimeRangeWithZone Period
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue
                    || !IsOccurrence
                    || Recurrence == null)
                {
                    return Definition.Period;
                }

                // For an occurrence that is not an exception, the period is rebuilt from its
                // original start plus the definition's duration; for example, a 09:00 start with a
                // 30 minute definition gives 09:00 to 09:30.
                return Recurrence.GetPeriod(Id.OriginalOccurrenceStartTime.Value, Definition);
            }
        }

        /// <summary>
        /// The Participants of this occurrence.
        /// </summary>
        public ParticipantDescriptor[] Participants
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue
                    || !IsOccurrence
                    || Recurrence == null)
                {
                    return Definition.Participants;
                }

                return Recurrence.GetParticipants(Id.OriginalOccurrenceStartTime.Value, Definition);
            }
        }

        /// <summary>
        /// The TimeZone of this occurrence.
        /// </summary>
        public TimeZoneInfo GetTimeZone()
        {
            return Period.TimeZoneInfo;
        }

        public override string ToString()
        {
            return ToString(Period.TimeZoneInfo);
        }

        public string ToString(TimeZoneInfo timeZone)
        {
            // Adds "Occurrence: " or "Recurring master: " only when IsRecurring, and shows "NULL
            // SUBJECT" when Subject is null.
            return $"{Subject ?? "NULL SUBJECT"} [{(IsRecurring ? (IsOccurrence ? "Occurrence: " : "Recurring master: ") : "")}{Period.ConvertToTimeZone(timeZone).ToTimeString()}] ({Id})";
        }

        public AppointmentId GetAppointmentId(AppointmentDescriptor descriptor)
        {
            // Uses AppointmentId equality, so another descriptor with the same global id or guid
            // and the same occurrence start also passes.
            if (descriptor.Id != this.Id)
            {
                throw new InvalidOperationException("Should only be used on the descriptor itself.");
            }

            return Id;
        }
    }
}
