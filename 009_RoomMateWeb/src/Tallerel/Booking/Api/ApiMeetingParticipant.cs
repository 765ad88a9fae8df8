/*
 * Two participant shapes with the same contact fields. ApiParticipant stands alone, while
 * ApiMeetingParticipant adds the ApiMeeting it belongs to. Because ApiMeeting lists ApiParticipant
 * entries, following a meeting's participants never leads back to a meeting through them.
 */
using System.Linq;
using System.Web;

namespace Tallerel.Booking.Api
{
    [System.ComponentModel.Remarks("Differs from <a href=\"#ApiMeetingParticipant\">MeetingParticipant</a> by not having a MeetingInfo attribute.")]
    public class ApiParticipant : ApiType
    {
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsExternal { get; set; }
        public string PhoneNumber { get; set; }
    }

    [System.ComponentModel.Remarks("Differs from <a href=\"#ApiParticipant\">Participant</a> by having a MeetingInfo attribute.")]
    public class ApiMeetingParticipant : ApiType
    {
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsExternal { get; set; }
        public string PhoneNumber { get; set; }
        public ApiMeeting Meeting { get; set; }
    }
}
