/*
 * Join row linking a display screen to a room it includes, with optional per-link key/value
 * configurations. It has no Id of its own; the storage context keys it by (DisplayScreenId,
 * RoomAtDisplayId).
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("IncludedRoom")]
    internal class IncludedRoomEntity
    {
        public List<IncludedRoomConfigurationEntity> IncludedRoomConfigurations { get; set; }
        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
    }
}
