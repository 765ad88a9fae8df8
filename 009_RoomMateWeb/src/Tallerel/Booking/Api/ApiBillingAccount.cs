/*
 * Billing account record with name, description, accounting code, a note-required flag, a
 * NoteRegex string and a deleted flag.
 */
namespace Tallerel.Booking.Api
{
    public class ApiBillingAccount : ApiType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string AccountingCode { get; set; }
        public bool RequiresNote { get; set; }
        public string NoteRegex { get; set; }
        public bool IsDeleted { get; set; }
    }
}
