/*
 * Supplies toggle values from deployment configuration, reading the key "FeatureToggle." plus the
 * toggle's class name (NightTime reads FeatureToggle.NightTime) and falling back to the
 * constructor's default when the setting is missing.
 */
using FeatureToggle.Core;

namespace RoomMate.Web.FeatureToggles
{
    internal class AppConfigurationFeatureToggleValueProvider : IBooleanToggleValueProvider
    {
        private readonly bool _defaultValueWhenMissing;

        public AppConfigurationFeatureToggleValueProvider(bool defaultValueWhenMissing)
        {
            _defaultValueWhenMissing = defaultValueWhenMissing;
        }

        public bool EvaluateBooleanToggleValue(IFeatureToggle toggle)
        {
            return DeploymentEnvironment.GetConfigurationSettingValue("FeatureToggle." + toggle.GetType().Name, _defaultValueWhenMissing);
        }
    }
}
