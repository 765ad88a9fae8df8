// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    /// <summary>
    /// A key-value setting of one included room. The room is reached through the pair of its
    /// room-at-display id and display-screen id, and through IncludedRoom.
    /// </summary>
    public class IncludedRoomConfigurationEntity
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int IncludedRoomRoomAtDisplayId { get; set; }
        public int IncludedRoomDisplayScreenId { get; set; }
        public IncludedRoomEntity IncludedRoom { get; set; }
    }
}
