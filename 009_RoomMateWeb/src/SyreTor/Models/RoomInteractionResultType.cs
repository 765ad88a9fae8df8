/*
 * Outcome kinds of a room interaction. Success is the zero default.
 */
namespace SyreTor.Models
{
    public enum RoomInteractionResultType
    {
        Success,
        Fail,
        Message
    }
}
