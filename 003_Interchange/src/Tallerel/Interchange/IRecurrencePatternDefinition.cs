using System;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange
{
    /// <summary>
    /// Read-only view of an Outlook-style recurrence. Dates come from PatternStartDate and
    /// PatternEndDate, while the time of day comes from StartTime. Instance 5 means "last",
    /// Interval is counted in months for yearly patterns, and an Interval of 0 means no frequency
    /// was given.
    /// </summary>
    public interface IRecurrencePatternDefinition
    {
        /// <summary>
        /// An integer value that represents the day of the month on which a recurring
        /// appointment occurs.
        /// </summary>
        int DayOfMonth { get; }
        /// <summary>
        /// A bitmask value that represents the days on which a recurring monthly nth, weekly
        /// or yearly nth appointment occurs.
        /// </summary>
        DaysOfWeek DayOfWeekMask { get; }
        /// <summary>
        /// An integer property that represents the duration of an occurrence of a recurring
        /// appointment.
        /// Measured in minutes.
        /// </summary>
        int Duration { get; }
        /// <summary>
        /// The last date and time when an occurrence of a recurring appointment occurs. 
        /// </summary>
        DateTimeWithZone EndTime { get; }
        /// <summary>
        /// An integer that represents the week of the month that a monthly nth or yearly nth
        /// appointment recurrence falls on, from first to fourth and last.
        /// </summary>
        int Instance { get; }
        /// <summary>
        /// An integer that represents the number of recurrence type units between each
        /// occurrence of a recurring appointment. Outlook represent intervals in units of
        /// Months for Year appointments.
        /// </summary>
        int Interval { get; }
        /// <summary>
        /// A integer that represents the month of the year in which a yearly nth appointment
        /// falls.
        /// </summary>
        int MonthOfYear { get; }
        /// <summary>
        /// Whether the recurrence is infinite
        /// </summary>
        bool IsInfiniteRecurrence { get; }
        /// <summary>
        /// The number of times the recurring appointment occurs. 
        /// </summary>
        int NumberOfOccurrences { get; }
        /// <summary>
        /// The last date and time that the recurring appointment occurs. 
        /// </summary>
        DateTimeWithZone PatternEndDate { get; }
        /// <summary>
        /// The first date and time when an occurrence of a recurring appointment occurs.
        /// </summary>
        DateTimeWithZone PatternStartDate { get; }
        /// <summary>
        /// Represents the recurrence type of a recurring appointment. 
        /// </summary>
        RecurrenceType RecurrenceType { get; }
        /// <summary>
        /// The regeneration flag is used to indicate that recurrence data has been changed,
        /// and the calendar folder recurrences should be regenerated.
        /// </summary>
        bool Regenerate { get; }
        /// <summary>
        /// The starting time for an occurrence of a recurring appointment.
        /// </summary>
        DateTimeWithZone StartTime { get; }
    }
}
