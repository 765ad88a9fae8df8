/*
 * Init is 0, so an unset Status reads as Init.
 */
namespace RoomMate.Web.Models
{
    public enum Status
    {
        Init,
        Error,
        Success
    }
}
