/*
 * The explicit Other = 4 makes Services 5, while Catering is 0 and Rooms 1.
 */
namespace Tallerel.Booking.Api
{
    public enum ApiResourceType
    {
        Catering,
        Rooms,
        Other = 4,
        Services
    }
}
