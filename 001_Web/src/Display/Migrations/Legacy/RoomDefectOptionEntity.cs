/*
 * Join row that enables a defect option on a display screen, with flags for its enabled and
 * triggered state. It is keyed by (DisplayScreenId, DefectOptionId), and DefectOptionExternalId is
 * the second half of its foreign key.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("RoomDefectOption")]
    internal class RoomDefectOptionEntity
    {
        public bool Enabled { get; set; }
        public bool IsTriggered { get; set; }
        public int DefectOptionExternalId { get; set; }
        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
        public int DefectOptionId { get; set; }
        public DefectOptionEntity DefectOption { get; set; }
    }
}
