/*
 * Asks for the bookings of one resource within a time range and turns each returned booking into a
 * BookingAppointment. The range is formatted with "u", which marks it Z without converting.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Booking.Api;
using RoomMate.Web.DataSources.Booking;
using RoomMate.Web.DataSources.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RoomMate.Web.Booking
{
    internal class FindBookingsByResourceIdRequest : ServiceRequest<FindItemsResultsBase<AppointmentBase>, IList<ApiBooking>>
    {
        /// <summary>
        /// Handed to every BookingAppointment built from the response, so those appointments route
        /// Save, Update and Delete back through this service.
        /// </summary>
        private readonly BookingExchangeService _service;

        public FindBookingsByResourceIdRequest(BookingExchangeService service, int resourceId, DateTimeRange period)
        {
            _service = service;
            PostData.Add("id", resourceId.ToString(CultureInfo.InvariantCulture));
            PostData.Add("start", period.Start.ToString("u"));
            PostData.Add("end", period.End.ToString("u"));
        }

        /// <summary>
        /// Start and End come from the booking's own period, while UtcReservationPeriod comes from
        /// the meeting's period, so the two can differ. The alternate period stays null when the
        /// meeting has none. Participants adds the external and internal counts, so 2 external and
        /// 5 internal give 7. A private meeting becomes Confidential.
        /// </summary>
        public override FindItemsResultsBase<AppointmentBase> TranslateServiceResponse(IList<ApiBooking> serviceResponse)
        {
            // Each booking needs non-null MeetingInfo, Owner, Contact, Period and Resource, since
            // all are dereferenced. The list is built eagerly.
            return new CustomFindItemsResults<AppointmentBase>(serviceResponse.Select(x => new BookingAppointment(
                _service, new EmailAddress(x.MeetingInfo.Owner.FullName, x.MeetingInfo.Owner.EmailAddress))
            {
                BookingId = x.Id,
                Subject = x.MeetingInfo.PublicSubject,
                AlternativeTitle = x.MeetingInfo.AlternateSubject,
                AlternativeOwner = x.MeetingInfo.AlternateOwner,
                Start = x.Period.StartUtc,
                End = x.Period.EndUtc,
                UtcReservationPeriod = new DateTimeRange(x.MeetingInfo.Period.StartUtc, x.MeetingInfo.Period.EndUtc),
                UtcAlternateReservationPeriod =
                    x.MeetingInfo.AlternatePeriod == null
                        ? null
                        : new DateTimeRange(x.MeetingInfo.AlternatePeriod.StartUtc, x.MeetingInfo.AlternatePeriod.EndUtc),
                Location = x.MeetingInfo.MeetingPlace,
                ResourceId = x.Resource.Id,
                BookingPreMinutes = x.PreMinutes,
                BookingPostMinutes = x.PostMinutes,
                ResourcePreMinutes = x.Resource.PreMinutes,
                ResourcePostMinutes = x.Resource.PostMinutes,
                MeetingType = x.MeetingInfo.MeetingType,
                OwnerEmail = x.MeetingInfo.Owner.EmailAddress,
                OwnerPhone = x.MeetingInfo.Owner.Phone,
                OwnerMobile = x.MeetingInfo.Owner.MobilePhone,
                Contact = x.MeetingInfo.Contact.FullName,
                ContactEmail = x.MeetingInfo.Contact.EmailAddress,
                ContactPhone = x.MeetingInfo.Contact.Phone,
                ContactMobile = x.MeetingInfo.Contact.MobilePhone,
                Participants = x.MeetingInfo.ExternalParticipantCount + x.MeetingInfo.InternalParticipantCount,
                Sensitivity = x.MeetingInfo.IsPrivate ? Sensitivity.Confidential : Sensitivity.Normal,
                MayBeAnnounced = x.MeetingInfo.MayBeAnnounced,
                IsLocked = x.IsLocked
            }).ToList<AppointmentBase>());
        }
    }
}
