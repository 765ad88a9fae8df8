/*
 * Groups what a tenant owns: users, display screens, defect options, feature toggles, rooms, raw
 * configurations, analytics collector states and confirmed meetings.
 */
using System.Collections.Generic;

namespace RoomMate.Web.Models.Entities
{
    public class TenantEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public List<AppUserEntity> AppUsers { get; set; }
        public List<DisplayScreenEntity> DisplayScreens { get; set; }
        public List<DefectOptionEntity> DefectOptions { get; set; }
        public List<FeatureToggleEntity> FeatureToggles { get; set; }
        /// <summary>
        /// Pairs with TenantId and Tenant on RoomAtDisplayEntity.
        /// </summary>
        public List<RoomAtDisplayEntity> RoomAtDisplays { get; set; }
        public List<RawConfigurationEntity> RawConfigurations { get; set; }
        public List<RoomAnalyticsCollectorStateEntity> RoomAnalyticsCollectorStates { get; set; }
        public List<ConfirmedMeetingEntity> ConfirmedMeetings { get; set; }
    }
}
