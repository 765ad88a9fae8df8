/*
 * Extends the EWS email address with a numeric location id, which ConvertToRoom copies onto the
 * room.
 */
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Booking
{
    public class BookingEmailAddress : EmailAddress
    {
        public BookingEmailAddress(string name, string address) : base(name, address)
        {
        }

        public int LocationId { get; set; }
    }
}
