/*
 * Row type for one appointment seen in a room, with its external appointment id and its start and
 * end times. Rows belong to a room through RoomAtDisplayId and are filled from the legacy room
 * analytics.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("RoomAppointmentRecord")]
    internal class RoomAppointmentRecordEntity
    {
        public int Id { get; set; }
        [Required]
        public string AppointmentId { get; set; }
        [Required]
        public DateTimeOffset AppointmentStart { get; set; }
        [Required]
        public DateTimeOffset AppointmentEnd { get; set; }
        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
    }
}
