/*
 * Holds one room's address check result. RoomId and Address are fixed by the constructor, while
 * the result flags and Error text stay settable for whoever fills them in.
 */
namespace RoomMate.Web.Helpers
{
    public class ExchangeRoomStatus
    {
        public int RoomId { get; private set; }
        public string Address { get; private set; }

        public bool Exists { get; set; }
        public bool Unique { get; set; }
        public bool RequestFailed { get; set; }
        public bool ConfiguredCorrectly { get; set; }

        public string Error { get; set; }

        public ExchangeRoomStatus(int roomId, string address)
        {
            RoomId = roomId;
            Address = address;
        }
    }
}
