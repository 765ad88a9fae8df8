/*
 * Describes an API user, whatever the file name suggests: login, initials, full name, email and
 * phone numbers, the company by name and by id, and a deleted flag.
 */
using System.Web;

namespace Tallerel.Booking.Api
{
    public class ApiUser : ApiType
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Initials { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public string CompanyName { get; set; }
        public int CompanyId { get; set; }
        public bool IsDeleted { get; set; }
    }
}
