/*
 * Immutable wrapper around a message string. Empty is one shared instance holding an empty string.
 */
namespace RoomMate.Web.Models
{
    public class MessageModel
    {
        public static readonly MessageModel Empty = new MessageModel("");
        public string Message { get; private set; }
        public MessageModel(string message)
        {
            Message = message;
        }
    }
}
