/*
 * Registers the application's toggles as static fields. Tenant-scoped toggles are wrapped in
 * TenantFeatureToggle so that tenant settings can override them, while global toggles stay plain.
 * TenantFeatureToggles gathers by reflection every public static field holding an
 * ITenantFeatureToggle. A new field of that kind therefore joins the list with no other change,
 * and its class name serves as both the configuration key suffix and the tenant override name.
 */
using System.Collections.Generic;
using System.Linq;
using FeatureToggle.Core;

namespace RoomMate.Web.FeatureToggles
{
    public static class Features
    {
        public static readonly ITenantFeatureToggle Wayfinding = new TenantFeatureToggle(new FeatureToggles.Wayfinding());
        public static readonly ITenantFeatureToggle NightTime = new TenantFeatureToggle(new FeatureToggles.NightTime());
        public static readonly ITenantFeatureToggle CollectAnalytics = new TenantFeatureToggle(new FeatureToggles.CollectAnalytics());
        public static readonly ITenantFeatureToggle QbicScreens = new TenantFeatureToggle(new FeatureToggles.QbicScreens());

        public static readonly IFeatureToggle DisposeResourcesOnShutdown = new FeatureToggles.DisposeResourcesOnShutdown();
        public static readonly IFeatureToggle CollectAnalyticsGlobal = new FeatureToggles.CollectAnalyticsGlobal();
        /// <summary>
        /// Static initializers run in textual order, so the four tenant fields are set before
        /// reflection reads them; OfType drops the two plain toggles, and the property's private
        /// backing field is not matched by the Public flag.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<ITenantFeatureToggle> TenantFeatureToggles { get; } = new List<object>(typeof(Features).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Select(x => x.GetValue(null)))
                .OfType<ITenantFeatureToggle>()
                .ToList().AsReadOnly();
    }

    internal class Wayfinding : SafeDefaultEnabledFeatureToggle { }
    internal class DisposeResourcesOnShutdown : SafeDefaultEnabledFeatureToggle { }
    internal class NightTime : SafeDefaultEnabledFeatureToggle { }
    internal class CollectAnalytics : SafeDefaultEnabledFeatureToggle { }
    internal class CollectAnalyticsGlobal : SafeDefaultEnabledFeatureToggle { }
    /// <summary>
    /// QbicScreens is the only toggle here that is off when its setting is absent; the other five
    /// are on.
    /// </summary>
    internal class QbicScreens : SafeDefaultDisabledFeatureToggle { }
}
