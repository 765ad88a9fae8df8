/*
 * Permission levels with explicit values, from AccessDenied at -1 up to Administrator at 5.
 */
namespace Tallerel.Booking.Api
{
    public enum ApiPermissionType
    {
        AccessDenied = -1,
        NoPermission = 0,
        View = 1,
        BookAuth = 2,
        Book = 3,
        Alter = 4,
        Administrator = 5
    }
}
