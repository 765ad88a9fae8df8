/*
 * Row of the Tenant table with a required Name. The list members are navigation collections for
 * the tenant's users, screens, defect options, rooms, raw configurations and confirmed meetings,
 * matching the parts that LegacyData loads from one tenant folder.
 */
namespace Display.Migrations.Legacy
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Tenant")]
    internal class TenantEntity
    {
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        public List<AppUserEntity> AppUsers { get; set; }
        public List<DisplayScreenEntity> DisplayScreens { get; set; }
        public List<DefectOptionEntity> DefectOptions { get; set; }
        public List<RoomAtDisplayEntity> RoomAtDisplays { get; set; }
        public List<RawConfigurationEntity> RawConfigurations { get; set; }
        public List<ConfirmedMeetingEntity> ConfirmedMeetings { get; set; }
    }
}
