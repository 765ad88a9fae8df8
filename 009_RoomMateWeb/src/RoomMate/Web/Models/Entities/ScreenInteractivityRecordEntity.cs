/*
 * Records one interaction with a display screen: when it happened, its command type, the
 * appointment id, the room address and a duration.
 */
using System;

namespace RoomMate.Web.Models.Entities
{
    public class ScreenInteractivityRecordEntity
    {
        public int Id { get; set; }
        public DateTimeOffset RecordedAt { get; set; }
        public string CommandType { get; set; }
        public string AppointmentId { get; set; }
        public int Duration { get; set; }
        public string RoomAddress { get; set; }

        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
    }
}
