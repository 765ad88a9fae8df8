/*
 * Supplies the booking API's locations as a collection of ApiLocation objects.
 */
using System.Collections.ObjectModel;
using Tallerel.Booking.Api;

namespace RoomMate.Web.Booking
{
    public interface ITallerelRoomLocationProvider
    {
        Collection<ApiLocation> GetLocations();
    }
}
