/*
 * A defect that can be reported from a screen. It holds a name, a display name, a confirmation
 * text, whether a comment may be added at the screen, and an email. It belongs to one tenant.
 */
using System.Collections.Generic;

// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    public class DefectOptionEntity
    {
        public int Id { get; set; }
        public int ExternalId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ConfirmationText { get; set; }
        public bool AllowCommentAtScreen { get; set; }
        public string Email { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        public List<RoomDefectOptionEntity> RoomDefectOptions { get; set; }
    }
}
