/*
 * Builds the form body for a new meeting over the appointment's span, with the service login as
 * both owner and contact.
 */
using ExchangeWebServicesAbstractions;

namespace RoomMate.Web.Booking
{
    internal class CreateMeetingRequest : ServiceRequest<int>
    {
        public CreateMeetingRequest(int locationId, BookingAppointment bookingAppointment, string ownerLogin)
        {
            PostData.Add("subject", bookingAppointment.GetSubject(false));
            PostData.Add("ownerLogin", ownerLogin);
            PostData.Add("contactLogin", ownerLogin);
            // The locationId field is sent only when the value is not 1.
            if (locationId != 1)
            {
                PostData.Add("locationId", locationId.ToString());
            }
            
            // Format "u" appends Z without converting, so StartUtc and EndUtc must already hold
            // UTC.
            PostData.Add("startUtc", bookingAppointment.StartUtc.ToString("u"));
            PostData.Add("endUtc", bookingAppointment.EndUtc.ToString("u"));
        }
    }
}
