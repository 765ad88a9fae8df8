/*
 * Stores a room shown on displays: its name in the data source, an optional custom name and
 * details, calendar settings, owning tenant, appointment records and analytics collector state.
 */
using System.Collections.Generic;

namespace RoomMate.Web.Models.Entities
{
    public class RoomAtDisplayEntity
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string NameInDataSource { get; set; }
        public string CustomName { get; set; }
        public string Address { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// Capacity and LocationId are nullable, so a missing value is stored as null rather than
        /// zero.
        /// </summary>
        public int? Capacity { get; set; }
        public int? LocationId { get; set; }

        public string GoogleCalendarId { get; set; }
        public string CalendarTimeZoneId { get; set; }
        public string SpaceSubdomain { get; set; }

        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }

        public List<RoomAppointmentRecordEntity> RoomAppointmentRecords { get; set; }
        public RoomAnalyticsCollectorStateEntity RoomAnalyticsCollectorState { get; set; }
    }
}
