using System;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Represents the descriptive portion of an Outlook appointment.
    /// </summary>
    [Serializable]
    public class AppointmentDefinition
    {
        /// <summary>
        /// The original Outlook Sequence number, as known from ACoS (client/server update number)
        /// </summary>
        public int? SequenceNumber { get; set; }
        /// <summary>
        /// A string that represents the subject of the appointment.
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// From .. to in the Outlook TimeZone.
        /// </summary>
        public DateTimeRangeWithZone Period { get; set; }
        /// <summary>
        /// For a recurring appointment this is the series list; an occurrence listed in the
        /// recurrence exceptions supplies its own participants instead.
        /// </summary>
        public ParticipantDescriptor[] Participants { get; set; }
        /// <summary>
        /// Denotes visibility to others in Outlook.
        /// </summary>
        public bool IsPublic { get; set; }
    }
}
