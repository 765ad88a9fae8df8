/*
 * Row type for the DefectOption table: a tenant's defect report choice with its names,
 * confirmation text and email. Besides the generated Id it keeps an ExternalId from the legacy
 * data. The storage context uses the pair (Id, ExternalId) as the principal key that
 * RoomDefectOptionEntity links point at.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("DefectOption")]
    internal class DefectOptionEntity
    {
        public int Id { get; set; }
        public int ExternalId { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public string DisplayName { get; set; }
        public string ConfirmationText { get; set; }
        public bool AllowCommentAtScreen { get; set; }
        [Required]
        public string Email { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        public List<RoomDefectOptionEntity> RoomDefectOptions { get; set; }
    }
}
