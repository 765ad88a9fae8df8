/*
 * Admin tabs. Displays is 0 and therefore the default.
 */
namespace RoomMate.Web.Models
{
    public enum Tab
    {
        Displays,
        Analytics,
        Settings,
    }
}
