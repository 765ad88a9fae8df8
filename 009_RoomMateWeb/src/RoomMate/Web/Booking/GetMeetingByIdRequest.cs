/*
 * Fetches one meeting, sending its id as form field "id".
 */
using Tallerel.Booking.Api;

namespace RoomMate.Web.Booking
{
    internal class GetMeetingByIdRequest : ServiceRequest<ApiMeeting>
    {
        public GetMeetingByIdRequest(int meetingId)
        {
            PostData.Add("id", meetingId.ToString());
        }
    }
}
