/*
 * Row type for the ConfirmedMeetings table, recording when a meeting, identified by its external
 * string id, was confirmed within a tenant.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("ConfirmedMeetings")]
    internal class ConfirmedMeetingEntity
    {
        public int Id { get; set; }
        [Required]
        public string MeetingId { get; set; }
        [Required]
        public DateTimeOffset MeetingConfirmationTime { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }
}
