/*
 * Defines the stored per-name toggle record and two configuration-backed toggle bases that differ
 * only in the value used when no setting exists.
 */
using SyreTor.ActionFilters;
using SyreTor.Controllers;
using FeatureToggle.Core;
using FeatureToggle.Toggles;
#pragma warning disable 612

namespace RoomMate.Web.FeatureToggles
{
    public class FeatureToggle : Tallerel.Persistence.IEntity, INamedFeatureToggle
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool FeatureEnabled { get; set; }
    }

    internal class SafeDefaultDisabledFeatureToggle : SimpleFeatureToggle
    {
        public SafeDefaultDisabledFeatureToggle()
        {
            // A missing setting reads as off, so a toggle built on this base stays disabled until
            // it is configured.
            ToggleValueProvider = new AppConfigurationFeatureToggleValueProvider(defaultValueWhenMissing: false);
        }
    }

    internal class SafeDefaultEnabledFeatureToggle : SimpleFeatureToggle
    {
        public SafeDefaultEnabledFeatureToggle()
        {
            // A missing setting reads as on, so a toggle built on this base is active unless
            // configured off.
            ToggleValueProvider = new AppConfigurationFeatureToggleValueProvider(defaultValueWhenMissing: true);
        }
    }
}
