/*
 * Visitor record linking a visitor participant to a host user, with status, category, badge and
 * card type ids, and car and WiFi details. The check-in and check-out times are nullable, so
 * either can be absent.
 */
using System;
using System.Web;

namespace Tallerel.Booking.Api
{
    public class ApiVisit : ApiType
    {
        public string LocationName { get; set; }
        public string Status { get; set; }
        public ApiParticipant Visitor { get; set; }
        public ApiUser Host { get; set; }
        public string Note { get; set; }
        public string CategoryName { get; set; }
        public DateTime? CheckedInAt { get; set; }
        public DateTime? CheckedOutAt { get; set; }
        public int BadgeId { get; set; }
        public int CardTypeId { get; set; }
        public bool CarArrival { get; set; }
        public string CarDetails { get; set; }
        public string WifiUser { get; set; }
        public string WifiPassword { get; set; }
    }
}
