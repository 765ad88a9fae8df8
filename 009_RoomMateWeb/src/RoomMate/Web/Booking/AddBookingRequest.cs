/*
 * Builds the form body that books one resource into an existing meeting.
 * BookingExchangeService.Save supplies both ids, and quantity, note and meeting-place flag are
 * fixed.
 */
namespace RoomMate.Web.Booking
{
    internal class AddBookingRequest : ServiceRequest<int>
    {
        public AddBookingRequest(int meetingId, int resourceId)
        {
            PostData.Add("meetingId", meetingId.ToString());
            PostData.Add("resourceId", resourceId.ToString());
            PostData.Add("quantity", "1");
            PostData.Add("bookingNote", "N/A");
            PostData.Add("useAsMeetingPlace", "True");
        }
    }
}
