/*
 * Row type recording when analytics were last collected for one room of a tenant; it has no Id,
 * and the storage context keys it by (TenantId, RoomAtDisplayId).
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("RoomAnalyticsCollectorState")]
    internal class RoomAnalyticsCollectorStateEntity
    {
        [Required]
        public DateTimeOffset LastRunAt { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
    }
}
