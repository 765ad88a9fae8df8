/*
 * One row per tenant and room-at-display that records, with its offset, when work for that room
 * last ran; both foreign keys come with navigation properties.
 */
using System;

// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    public class RoomAnalyticsCollectorStateEntity
    {
        public DateTimeOffset LastRunAt { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
    }
}
