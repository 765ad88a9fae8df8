namespace RoomMate.Web.DataSources.GoogleApps
{
    using System;
    using Microsoft.Exchange.WebServices.Data;
    using Common;
    using RoomMate.Web.GoogleApps;

    /// <summary>
    /// Application-specific appointment derived from the <see cref="AbstractAppointment"/> class.
    /// </summary>
    /// <remarks>
    /// GoogleApps only need and understand a limited part of the appointment information.
    /// </remarks>
	public class GoogleAppsAppointment : AbstractAppointment<GoogleAppsExchangeService>
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleAppsAppointment"/> class.
        /// </summary>
        /// <remarks>
        /// A GoogleAppsAppointment is usually instantiated by a call to <see cref="GoogleAppsExchangeService.CreateAppointment(EmailAddress)"/>.
        /// </remarks>
        public GoogleAppsAppointment(GoogleAppsExchangeService service) : this(service, new EmailAddress())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleAppsAppointment"/> class.
        /// </summary>
        /// <remarks>
        /// A GoogleAppsAppointment is usually instantiated by a call to <see cref="GoogleAppsExchangeService.CreateAppointment(EmailAddress)"/>.
        /// </remarks>
        public GoogleAppsAppointment(GoogleAppsExchangeService service, EmailAddress organizer) : base(service, organizer)
        {
        }

        /// <summary>
        ///  Gets the id of the item.
        /// </summary>
        /// <remarks>
        /// An ItemId instance is only returned for existing items.
        /// </remarks>
        public override ItemId Id
        {
            get
            {
                // Without an EventId the appointment does not yet exist on the calendar, so it has
                // no Id.
                if (this.EventId == null)
                    return null;

                // The Id joins CalendarId and EventId with one space. CalendarId "c" and EventId
                // "e" give "c e". A null CalendarId concatenates as empty, giving " e".
                return new ItemId(CalendarId + " " + EventId);
            }
        }
        
        /// <summary>
        /// Saves this appointment in a specific folder.
        /// </summary>
        /// <param name="parentFolderId">The Id of the folder in which to save this item.</param>
        /// <remarks>
        /// The booked Appointment is defaulted to a 'Confirm' <see cref="GoogleAppsEventStatus">status</see>. This is not supported by Google Apps
        /// and thus is ignored during the call.  However, this does mean that any appointment saved to Google Apps
        /// will have a 'Confirm' status.
        /// </remarks>
        public override void Save(FolderId parentFolderId)
        {
            // Saving is delegated to the service along with the folder id. Any status limits
            // described above are applied there.
            this._service.Save(this, parentFolderId);
        }
        
        /// <summary>
        /// Updates the properties of this appointment and saves the changes in the Exchange store.
        /// </summary>
        /// <param name="conflictResolutionMode">Effect of appointment conflicts on the update operation.</param>
        /// <param name="sendInvitationsOrCancellationsMode">Indicates if meeting updates should be sent to attendees.</param>
        public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            // Both modes are ignored. The service always performs a plain update.
            this._service.Update(this);
        }

        /// <summary>
        /// Deleting is not supported for this appointment.
        /// </summary>
        /// <param name="deleteMode">deletion type.</param>
        /// <param name="sendCancellationsMode">Indicates if meeting cancellations should be sent to attendees.</param>
        public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            // Deleting always throws, so callers must never call Delete on this type.
            throw new NotSupportedException("Google Apps events are supposed to be deleted");
        }

        /// <summary>
        ///     Reference to the real BusyResult entity 
        /// </summary>
        /// <remarks>
        ///     Set in the GoogleAppsExchangeService during the parsing of a QueryResult from Google Apps
        /// </remarks>
        internal string EventId { get; set; }
    
        /// <summary>
        ///     Reference to the real Calendar this appointment belongs to
        /// </summary>
        /// <remarks>
        ///     Set in the GoogleAppsExchangeService during the parsing of a QueryResult from Google Apps
        ///     Must be set to provide an ItemId
        /// </remarks>
        internal string CalendarId { get; set; }
    }
	
}
