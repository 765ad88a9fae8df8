/*
 * Fetches one resource record by id, written in invariant culture.
 */
using Tallerel.Booking.Api;
using System.Globalization;

namespace RoomMate.Web.Booking
{
    internal class GetResourceByIdRequest : ServiceRequest<ApiResource>
    {
        public GetResourceByIdRequest(int resourceId)
        {
            PostData.Add("id", resourceId.ToString(CultureInfo.InvariantCulture));
        }
    }
}
