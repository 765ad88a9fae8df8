/*
 * Resolves a feature per tenant: a configured feature whose name equals the default toggle's class
 * name decides the result, otherwise the configuration-backed default does. AsFeatureToggle
 * freezes that answer into a fixed-value toggle for code that takes a plain IFeatureToggle.
 */
using RoomMate.Web.Tenancy;
using FeatureToggle.Core;
using System;
using System.Linq;

namespace RoomMate.Web.FeatureToggles
{
    public class TenantFeatureToggle : ITenantFeatureToggle
    {
        private readonly IFeatureToggle _defaultFeatureToggle;

        public string Name { get; private set; }

        public bool IsFeatureEnabledByDefault => _defaultFeatureToggle.FeatureEnabled;

        public TenantFeatureToggle(IFeatureToggle defaultFeatureToggle)
        {
            if (defaultFeatureToggle == null)
            {
                throw new ArgumentNullException(nameof(defaultFeatureToggle));
            }

            _defaultFeatureToggle = defaultFeatureToggle;
            // The class name, e.g. NightTime, is the key looked up among the tenant's configured
            // features.
            Name = defaultFeatureToggle.GetType().Name;
        }

        public bool FeatureEnabled(Tenant tenant)
        {
            if (tenant == null)
            {
                throw new ArgumentNullException(nameof(tenant));
            }

            var toggle = tenant.GetConfiguredFeatures().FirstOrDefault(x => x.Name == this.Name);
            // With duplicate names the first match wins; with no match the default toggle's
            // configuration value is used.
            return (toggle ?? _defaultFeatureToggle).FeatureEnabled;
        }

        public IFeatureToggle AsFeatureToggle(Tenant tenant)
        {
            if (tenant == null)
            {
                throw new ArgumentNullException(nameof(tenant));
            }

            // The value is read once here, so later changes to the tenant's features do not reach
            // the returned toggle.
            return new ConstantFeatureToggle(FeatureEnabled(tenant));
        }

        private class ConstantFeatureToggle : IFeatureToggle
        {
            public bool FeatureEnabled { get; private set; }

            public ConstantFeatureToggle(bool featureEnabled)
            {
                FeatureEnabled = featureEnabled;
            }
        }
    }
}
