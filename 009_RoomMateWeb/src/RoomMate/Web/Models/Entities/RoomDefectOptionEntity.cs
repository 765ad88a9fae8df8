/*
 * Links one display screen to one defect option, with flags for whether that option is enabled and
 * currently triggered.
 */
using System;

namespace RoomMate.Web.Models.Entities
{
    public class RoomDefectOptionEntity
    {
        public Boolean Enabled { get; set; }
        public Boolean IsTriggered { get; set; }
        public int DefectOptionExternalId { get; set; }

        public Int32 DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }

        public Int32 DefectOptionId { get; set; }
        public DefectOptionEntity DefectOption { get; set; }
    }
}
