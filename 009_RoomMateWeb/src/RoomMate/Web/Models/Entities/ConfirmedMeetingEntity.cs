/*
 * Records that a meeting, identified by its id string, was confirmed and when, keeping the offset.
 * TenantId and Tenant tie the record to its tenant.
 */
using System;

// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    public class ConfirmedMeetingEntity
    {
        public int Id { get; set; }
        public string MeetingId { get; set; }
        public DateTimeOffset MeetingConfirmationTime { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }
}
