using System;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Represents an Outlook occurrence. 
    /// </summary>
    [Serializable]
    public class AppointmentOccurrenceDescriptor : IAppointmentData
    {
        /// <summary>
        /// Sequence number, as known from ACoS (client/server update number)
        /// </summary>
        public int? SequenceNumber { get; set; }

        /// <summary>
        /// Subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// From .. to the local Outlook TimeZone.
        /// </summary>
        public DateTimeRangeWithZone Period { get; set; }

        /// <summary>
        /// List of participants.
        /// </summary>
        public ParticipantDescriptor[] Participants { get; set; }

        /// <summary>
        /// The original starting time.
        /// </summary>
        public DateTimeWithZone OriginalStartTime { get; set; }

        /// <summary>
        /// True if this is an exception to the recurrence pattern. 
        /// </summary>
        public bool IsException { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsPublic { get; set; }

        /// <summary>
        /// Master's ids plus this OriginalStartTime, which is the key RecurrenceDescriptor matches
        /// exceptions on.
        /// </summary>
        public AppointmentId GetAppointmentId(AppointmentDescriptor descriptor)
        {
            return new AppointmentId()
            {
                ApplicationGuid = descriptor.Id.ApplicationGuid,
                EntryId = descriptor.Id.EntryId,
                GlobalAppointmentId = descriptor.Id.GlobalAppointmentId,
                OriginalOccurrenceStartTime = OriginalStartTime
            };
        }

        /// <summary>
        /// Shares the master's Definition and Recurrence objects, so Subject, Period and
        /// Participants are looked up again by OriginalStartTime. This occurrence's data shows only
        /// if it is in Recurrence.Exceptions. IsDeleted is the only value taken from the occurrence
        /// itself.
        /// </summary>
        public AppointmentDescriptor AsAppointmentDescriptor(
            AppointmentDescriptor recurrenceMaster)
        {
            return new AppointmentDescriptor
            {
                Id = GetAppointmentId(recurrenceMaster),
                Owner = recurrenceMaster.Owner,
                Definition = recurrenceMaster.Definition,
                IsOccurrence = true,
                IsDeleted = IsDeleted,
                IsMeetingInvitation = recurrenceMaster.IsMeetingInvitation,
                IsInferred = recurrenceMaster.IsInferred,
                ParentEntryId = recurrenceMaster.ParentEntryId,
                Recurrence = recurrenceMaster.Recurrence
            };
        }



    }
}
