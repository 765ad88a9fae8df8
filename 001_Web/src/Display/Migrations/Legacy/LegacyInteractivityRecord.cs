/*
 * One screen interaction read by LegacyScreenAnalytics, which keeps only records whose IsValid is
 * true.
 */
using System;

namespace Display.Migrations.Legacy
{
    internal class LegacyInteractivityRecord
    {
        public DateTime RecordedAt { get; set; }

        public string RoomAddress { get; set; }

        public string CommandType { get; set; }

        public string AppointmentId { get; set; }

        public int? Duration { get; set; }

        /// <summary>
        /// True only when both AppointmentId and RoomAddress are non-null; empty strings still
        /// pass.
        /// </summary>
        public bool IsValid => AppointmentId != null && RoomAddress != null;
    }
}
