using Tallerel.Interchange;
using System;
using System.Linq;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Outlook recurrence data.
    /// </summary>
    [Serializable]
    public class RecurrenceDescriptor : IRecurrencePatternDefinition
    {
        /// <summary>
        /// The Outlook appointments representing occurrences with different data
        /// than the master appointment.
        /// </summary>
        public AppointmentOccurrenceDescriptor[] Exceptions { get; set; }

        /// <summary>
        /// An integer value that represents the day of the month on which a recurring
        /// appointment occurs.
        /// </summary>
        public int DayOfMonth { get; set; }
        /// <summary>
        /// A bitmask value that represents the days on which a recurring monthly nth, weekly
        /// or yearly nth appointment occurs.
        /// </summary>
        public DaysOfWeek DayOfWeekMask { get; set; }
        /// <summary>
        /// An integer property that represents the duration of an occurrence of a recurring
        /// appointment.
        /// Measured in minutes.
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        /// The last date and time when an occurrence of a recurring appointment occurs. 
        /// </summary>
        public DateTimeWithZone EndTime { get; set; }
        /// <summary>
        /// An integer that represents the week of the month that a monthly nth or yearly nth
        /// appointment recurrence falls on, from first to fourth and last.
        /// </summary>
        public int Instance { get; set; }
        /// <summary>
        /// An integer that represents the number of recurrence type units between each
        /// occurrence of a recurring appointment. Outlook represent intervals in units of
        /// Months for Year appointments.
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// A integer that represents the month of the year in which a yearly nth appointment
        /// falls.
        /// </summary>
        public int MonthOfYear { get; set; }
        /// <summary>
        /// Whether the recurrence is infinite
        /// </summary>
        public bool IsInfiniteRecurrence { get; set; }
        /// <summary>
        /// The number of times the recurring appointment occurs. 
        /// </summary>
        public int NumberOfOccurrences { get; set; }
        /// <summary>
        /// The last date and time that the recurring appointment occurs. 
        /// </summary>
        public DateTimeWithZone PatternEndDate { get; set; }
        /// <summary>
        /// The first date and time when an occurrence of a recurring appointment occurs.
        /// </summary>
        public DateTimeWithZone PatternStartDate { get; set; }
        /// <summary>
        /// Represents the recurrence type of a recurring appointment. 
        /// </summary>
        public RecurrenceType RecurrenceType { get; set; }
        /// <summary>
        /// The regeneration flag is used to indicate that recurrence data has been changed,
        /// and the calendar folder recurrences should be regenerated.
        /// </summary>
        public bool Regenerate { get; set; }

        /// <summary>
        /// The starting time for an occurrence of a recurring appointment.
        /// </summary>
        public DateTimeWithZone StartTime { get; set; }


        /// <summary>
        /// Only the OriginalStartTime key matters; the found exception is discarded.
        /// </summary>
        public bool IsException(DateTimeWithZone originalStartTime)
        {
            AppointmentOccurrenceDescriptor exception;
            return FindAsException(originalStartTime, out exception);
        }

        /// <summary>
        /// Same fallback rule as GetSubject.
        /// </summary>
        public int? GetSequenceNumber(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (!FindAsException(originalStartTime, out exception))
            {
                return definition.SequenceNumber;
            }

            return exception.SequenceNumber;
        }


        /// <summary>
        /// Finds the Subject from the exceptions or, if none is found,
        /// the original subject from the definition.
        /// </summary>
        public string GetSubject(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (!FindAsException(originalStartTime, out exception))
            {
                return definition.Subject;
            }

            // A matching exception wins even when its Subject is null; there is no fallback to the
            // definition then.
            return exception.Subject;
        }

        /// <summary>
        /// Finds the Period from the exceptions or, if none is found,
        /// the original period from the definition.
        /// </summary>
        public DateTimeRangeWithZone GetPeriod(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (FindAsException(originalStartTime, out exception))
            {
                // An exception's period is returned as stored and may start away from
                // originalStartTime.
                return exception.Period;
            }

            // A plain occurrence keeps the master's length, taken from definition.Period, not from
            // Duration. Example: master 09:00–10:30 and original start 14:00 give 14:00–15:30.
            var start = originalStartTime;
            var end = originalStartTime.Add(definition.Period.DurationTimeSpan);
            return new DateTimeRangeWithZone(start, end);

        }

        /// <summary>
        /// Finds the Participants from the exceptions or, if none is found,
        /// the original participants from the definition.
        /// </summary>
        public ParticipantDescriptor[] GetParticipants(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (!FindAsException(originalStartTime, out exception))
            {
                return definition.Participants;
            }

            // Null participants on a matching exception are returned as null, not the definition's
            // list.
            return exception.Participants;
        }

        /// <summary>
        /// Null or empty Exceptions gives false. Matching uses DateTimeWithZone ==. SingleOrDefault
        /// throws InvalidOperationException if two exceptions share one OriginalStartTime, so keep
        /// that key unique.
        /// </summary>
        private bool FindAsException(DateTimeWithZone originalStartTime, out AppointmentOccurrenceDescriptor exception)
        {
            exception = null;
            if (Exceptions != null && Exceptions.Length > 0)
            {
                exception = Exceptions.SingleOrDefault(ex => ex.OriginalStartTime == originalStartTime);
            }
            return exception != null;
        }
    }
}
