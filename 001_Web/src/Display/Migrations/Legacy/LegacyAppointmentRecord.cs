/*
 * One appointment from room analytics files, with Start and End in UTC.
 */
using System;

namespace Display.Migrations.Legacy
{
    internal class LegacyAppointmentRecord
    {
        public string Id { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
