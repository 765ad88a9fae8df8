/*
 * Fetches cached room descriptions by tenant name and integer key, and refreshes every
 * description.
 */
namespace RoomMate.Web.Domain
{
    public interface IRoomDescriptionCache
    {
        RoomDescription Get(string tenantName, int key);
        void UpdateAllRoomDescriptions();
    }
}
