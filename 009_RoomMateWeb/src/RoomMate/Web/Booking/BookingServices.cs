/*
 * Builds requests for the booking web API. Each constructor adds named string fields to PostData.
 * The two generic requests also turn the typed API response into Exchange abstraction objects
 * through TranslateServiceResponse. The other requests only carry their fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Booking.Api;
using Tallerel.Logging;
using RoomMate.Web.DataSources.Common;

namespace RoomMate.Web.Booking
{
    /// <summary>
    /// Fetches one booking by its numeric id and maps the returned ApiBooking onto a
    /// BookingAppointment bound to the given BookingExchangeService.
    /// </summary>
    internal class GetBookingByIdRequest : ServiceRequest<AppointmentBase, ApiBooking>
    {
        /// <summary>
        /// Handed to every appointment built in TranslateServiceResponse, so the result stays tied
        /// to the service that asked for it.
        /// </summary>
        private readonly BookingExchangeService _service;


        public GetBookingByIdRequest(BookingExchangeService service, int bookingId)
            : base()
        {
        _service = service;
        // Invariant culture keeps the id as plain digits whatever the server culture is, e.g. 1234
        // is sent as "1234".
        this.PostData.Add("id", bookingId.ToString(CultureInfo.InvariantCulture));
        }


        public override AppointmentBase TranslateServiceResponse(ApiBooking x)
        {
        // The organizer comes from MeetingInfo.Owner (full name and email), and the booking id is
        // copied so the appointment can be matched back to its booking.
        var appt = new BookingAppointment(_service, new EmailAddress(x.MeetingInfo.Owner.FullName, x.MeetingInfo.Owner.EmailAddress)) { BookingId = x.Id };
        appt.Subject = x.MeetingInfo.PublicSubject;
        appt.StartTimeZone = x.Period.TimeZoneInfo;
        appt.Start = x.Period.StartUtc; // Utc sic!!!
        appt.EndTimeZone = x.Period.TimeZoneInfo;
        appt.End = x.Period.EndUtc; // Utc sic!!!
        appt.Location = x.MeetingInfo.MeetingPlace;
        appt.ResourceId = x.Resource.Id;
        appt.BookingPreMinutes = x.PreMinutes;
        appt.BookingPostMinutes = x.PostMinutes;
        appt.ResourcePreMinutes = x.Resource.PreMinutes;
        appt.ResourcePostMinutes = x.Resource.PostMinutes;

        appt.MeetingType = x.MeetingInfo.MeetingType;
        appt.OwnerEmail = x.MeetingInfo.Owner.EmailAddress;
        appt.OwnerPhone = x.MeetingInfo.Owner.Phone;
        appt.OwnerMobile = x.MeetingInfo.Owner.MobilePhone;
        appt.Contact = x.MeetingInfo.Contact.FullName;
        appt.ContactEmail = x.MeetingInfo.Contact.EmailAddress;
        appt.ContactPhone = x.MeetingInfo.Contact.Phone;
        appt.ContactMobile = x.MeetingInfo.Contact.MobilePhone;
        // Participants is the sum of the two counts, e.g. 3 external plus 5 internal gives 8.
        appt.Participants = x.MeetingInfo.ExternalParticipantCount + x.MeetingInfo.InternalParticipantCount;
        // A private booking maps to Confidential; any other booking maps to Normal.
        appt.Sensitivity = x.MeetingInfo.IsPrivate ? Sensitivity.Confidential : Sensitivity.Normal;
        appt.MayBeAnnounced = x.MeetingInfo.MayBeAnnounced;
        return appt;
        }
    }


    internal class RescheduleBookingRequest : ServiceRequest
    {
        public RescheduleBookingRequest(int bookingId, DateTime startUtc, DateTime endUtc)
            : base()
        {
        this.PostData.Add("bookingId", bookingId.ToString(CultureInfo.InvariantCulture));
        // The "u" format writes the universal sortable pattern ending in Z but does not convert
        // the value, so callers must already pass UTC times.
        this.PostData.Add("startUtc", startUtc.ToString("u"));
        this.PostData.Add("endUtc", endUtc.ToString("u"));
        }
    }


    internal class DeleteBookingRequest : ServiceRequest
    {
        public DeleteBookingRequest(int bookingId)
            : base()
        {
        this.PostData.Add("bookingId", bookingId.ToString(CultureInfo.InvariantCulture));
        }
    }


    internal class FindResourcesByNameRequest : ServiceRequest<NameResolutionCollectionBase, IList<ApiResource>>
    {
        public FindResourcesByNameRequest(string searchTerm) : base()
        {
            this.PostData.Add("searchTerm", searchTerm);
        }

        public override NameResolutionCollectionBase TranslateServiceResponse(IList<ApiResource> serviceResponse)
        {
            // Deleted resources and any resource whose type is not Rooms are dropped. Each
            // remaining resource becomes a name resolution whose address field holds its numeric
            // id, e.g. id 42 gives address "42".
            return new CustomNameResolutionCollection(serviceResponse
                .Where(x => x.IsDeleted == false && x.Type == ApiResourceType.Rooms)
                .Select(x => new CustomNameResolution(new EmailAddress(x.Name, x.Id.ToString(CultureInfo.InvariantCulture)))));
        }
    }


    /// <summary>
    /// Sends a realm and token pair to be checked; the request has no response translation.
    /// </summary>
    internal class VerifyAuthTokenRequest : ServiceRequest
    {
        public VerifyAuthTokenRequest(string realm, string token) : base()
        {
            this.PostData.Add("realm", realm);
            this.PostData.Add("authToken", token);
        }
    }
}
