/*
 * A join row that places one room-at-display on one display screen. It holds both foreign-key ids
 * with their navigation properties, and the configuration rows that belong to this inclusion.
 */
using System.Collections.Generic;

// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    public class IncludedRoomEntity
    {
        public List<IncludedRoomConfigurationEntity> IncludedRoomConfigurations { get; set; }
        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
    }
}
