/*
 * Location record with a time zone identifier, a service charge type and a deleted flag.
 */
using System.Web;

namespace Tallerel.Booking.Api
{
    public class ApiLocation : ApiType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TimeZoneId { get; set; }
        public ApiServiceChargeType ServiceChargeType { get; set; }
        public bool IsDeleted { get; set; }
    }
}
