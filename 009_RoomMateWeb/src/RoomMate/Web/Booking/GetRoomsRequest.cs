/*
 * Lists rooms as email addresses whose address part is the resource id. BookingExchangeService
 * later parses that id back from folder mailboxes.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Booking.Api;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using RoomMate.Web.DataSources.Booking;

namespace RoomMate.Web.Booking
{
    internal class GetRoomsRequest : ServiceRequest<Collection<EmailAddress>, IList<ApiResource>>
    {
        public override Collection<EmailAddress> TranslateServiceResponse(IList<ApiResource> serviceResponse)
        {
            // Deleted resources are dropped, and each remaining one keeps its LocationId on the
            // BookingEmailAddress.
            return new Collection<EmailAddress>(serviceResponse.Where(x => !x.IsDeleted).Select(x =>
                new BookingEmailAddress(x.Name, x.Id.ToString(CultureInfo.InvariantCulture))
                { LocationId = x.LocationId })
                .Cast<EmailAddress>().ToList());
        }
    }
}
