/*
 * A room description subtype that adds nothing beyond the base constructor.
 */
namespace RoomMate.Web.Domain
{
    public class NativeRoomDescription : RoomDescription
    {
        public NativeRoomDescription(int id) : base(id)
        {
        }
    }
}
