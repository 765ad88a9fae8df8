/*
 * A selectable option tied to a location by LocationId, with a note-required flag and an active
 * flag.
 */
namespace Tallerel.Booking.Api
{
    public class ApiAddressOption : ApiType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int LocationId { get; set; }
        public bool RequiresNote { get; set; }
        public bool IsActive { get; set; }
    }
}
