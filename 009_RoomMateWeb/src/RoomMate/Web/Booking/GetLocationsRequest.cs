/*
 * Requests the location list with no form fields; the response is returned as received.
 */
using Tallerel.Booking.Api;
using System.Collections.ObjectModel;

namespace RoomMate.Web.Booking
{
    internal class GetLocationsRequest : ServiceRequest<Collection<ApiLocation>>
    {
    }
}
