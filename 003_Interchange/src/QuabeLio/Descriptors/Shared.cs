using System;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Denotes which days of the week a meeting recurs (for a weekly recurrence)
    /// </summary>
    [Flags]
    [Serializable]
    public enum DaysOfWeek
    {
        /// <summary>
        /// One bit per day, combined with |. Example: Monday | Wednesday | Friday = 0x02 + 0x08 +
        /// 0x20 = 0x2A.
        /// </summary>
        Sunday = 0x00000001,
        Monday = 0x00000002,
        Tuesday = 0x00000004,
        Wednesday = 0x00000008,
        Thursday = 0x00000010,
        Friday = 0x00000020,
        Saturday = 0x00000040,
    }

    /// <summary>
    /// These values are mirrored to the MAPI control values of attendee's response status fields.
    /// Refer to the Exchange MAPI documentation for further information.
    /// </summary>
    [Serializable]
    public enum ParticipantResponseType
    {
        /// <summary>
        /// Values are implicit, 0 to 5 in declaration order. Reordering or inserting members
        /// changes the stored numbers.
        /// </summary>
        Unknown, //olResponseNone 
        Organizer, //olResponseOrganized
        Tentative, //olResponseTentative
        Accept, //olResponseAccepted
        Decline, //olResponseDeclined
        NoResponseReceived // Person has not confirmed his receipt of the appointment
    }

    /// <summary>
    /// Denotes the recurrence type, such as daily, Nth weekday of each month, last day of February etc.
    /// </summary>
    [Serializable]
    public enum RecurrenceType
    {
        RecursDaily = 0,
        RecursWeekly = 1,
        RecursMonthly = 2,
        RecursMonthNth = 3,
        /// <summary>
        /// The numbering skips 4. Keep these explicit values when adding members.
        /// </summary>
        RecursYearly = 5,
        RecursYearNth = 6
    };

    /// <summary>
    /// For internal use only
    /// </summary>
    [Serializable]
    public enum SyncAction
    {
        /// <summary>
        /// Implicit values 0 to 3 in this order.
        /// </summary>
        Delete, Update, Copy, Cancel
    }
}
