/*
 * A single booking as exposed by the booking API. It holds quantity and price, a zoned period with
 * integer pre- and post-minute counts, a lock flag, and creation and modification times. It also
 * links the meeting, resource and billing account, plus a free-text billing note.
 */
using SyreTor;
using System;

namespace Tallerel.Booking.Api
{
    public class ApiBooking : ApiType
    {
        public int Id { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public DateTimeRangeWithZone Period { get; set; }
        public int PreMinutes { get; set; }
        public int PostMinutes { get; set; }
        public bool IsLocked { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string Note { get; set; }
        public ApiMeeting MeetingInfo { get; set; }
        public ApiResource Resource { get; set; }
        public ApiBillingAccount BillingAccount { get; set; }
        public string BillingNote { get; set; }
    }
}
