/*
 * Records one appointment's id and time span against the room display it belongs to, linked by
 * RoomAtDisplayId.
 */
using System;

namespace RoomMate.Web.Models.Entities
{
    public class RoomAppointmentRecordEntity
    {
        public int Id { get; set; }
        public string AppointmentId { get; set; }
        public DateTimeOffset AppointmentStart { get; set; }
        public DateTimeOffset AppointmentEnd { get; set; }

        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
    }
}
