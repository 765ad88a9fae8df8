/*
 * Row type for one recorded interaction on a display screen: when it happened, the command type,
 * the appointment and room address it concerned, and a duration. Records belong to a screen
 * through DisplayScreenId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("ScreenInteractivityRecord")]
    internal class ScreenInteractivityRecordEntity
    {
        public int Id { get; set; }
        [Required]
        public DateTimeOffset RecordedAt { get; set; }
        [Required]
        public string CommandType { get; set; }
        [Required]
        public string AppointmentId { get; set; }
        public int Duration { get; set; }
        [Required]
        public string RoomAddress { get; set; }
        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
    }
}
