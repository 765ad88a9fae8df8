/*
 * Tracks booking-service login state: a settable flag, a cookie container, and an Update that
 * takes a BookingConfiguration.
 */
using System.Net;

namespace RoomMate.Web.DataSources.Booking
{
    public interface IAuthenticator
    {
        bool IsAuthenticated { get; set; }
        CookieContainer Cookies { get; }

        void Update(BookingConfiguration configuration);
    }
}
