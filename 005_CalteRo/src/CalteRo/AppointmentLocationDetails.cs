/*
 * Plain holder for one appointment location: a display name and an email address.
 */
namespace CalteRo
{
    public class AppointmentLocationDetails
    {
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
    }
}
