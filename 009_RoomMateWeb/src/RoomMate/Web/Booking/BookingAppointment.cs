/*
 * Presents a booking from the booking service as an Exchange-style appointment, so calendar code
 * written against AbstractAppointment can read and change bookings. Save, Update and Delete do not
 * talk to the server themselves. They pass the appointment to its BookingExchangeService, which
 * uses BookingId to pick the remote booking.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.DataSources.Common;
using System;
using System.Globalization;

namespace RoomMate.Web.Booking
{
    public class BookingAppointment : AbstractAppointment<BookingExchangeService>
    {
        #region -- Construction --

        /// <summary>
        /// Uses an empty EmailAddress as organizer, which is how
        /// BookingExchangeService.CreateAppointment builds new, unsaved appointments.
        /// </summary>
        public BookingAppointment(BookingExchangeService service) : this(service, new EmailAddress())
        {
        }

        public BookingAppointment(BookingExchangeService service, EmailAddress organizer) : base(service, organizer)
        {
        }

        #endregion


        #region -- Public overrided methods --

        public override ItemId Id
        {
            // The id is BookingId in invariant culture, so BookingExchangeService.BindAppointment
            // can parse it back. An unsaved appointment yields "0".
            get { return new ItemId(BookingId.ToString(CultureInfo.InvariantCulture)); }
        }

        public override void Save(FolderId parentFolderId)
        {
            _service.Save(this, parentFolderId);
        }

        /// <summary>
        /// The conflict and invitation modes are not passed on; the service only reschedules start
        /// and end.
        /// </summary>
        public override void Update(ConflictResolutionMode conflictResolutionMode,
            SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            _service.Update(this);
        }

        public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            _service.Delete(this);
        }

        #endregion


        #region -- Public properties --

        /// <summary>
        /// Zero means not yet saved. Save creates a booking only then, and Update and Delete throw.
        /// </summary>
        public int BookingId { get; set; }
        public string OwnerEmail { get; set; }
        public string OwnerPhone { get; set; }
        public string OwnerMobile { get; set; }
        public string Contact { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string ContactMobile { get; set; }
        public string MeetingType { get; set; }
        public int Participants { get; set; }
        public bool MayBeAnnounced { get; set; }
        public string AlternativeTitle { get; set; }
        public string AlternativeOwner { get; set; }
        public DateTimeRange UtcReservationPeriod { get; set; }
        public DateTimeRange UtcAlternateReservationPeriod { get; set; }
        public int ResourceId { get; set; }
        public int BookingPreMinutes { get; set; }
        public int BookingPostMinutes { get; set; }
        public int ResourcePreMinutes { get; set; }
        public int ResourcePostMinutes { get; set; }
        public bool IsLocked { get; set; }

        #endregion
    }
}
