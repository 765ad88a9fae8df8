/*
 * Feature toggle whose state can differ per tenant. It has a default and converts to a plain
 * IFeatureToggle for a given tenant.
 */
using FeatureToggle.Core;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.FeatureToggles
{
    public interface ITenantFeatureToggle
    {
        string Name { get; }
        bool IsFeatureEnabledByDefault { get; }
        bool FeatureEnabled(Tenant tenant);
        IFeatureToggle AsFeatureToggle(Tenant tenant);
    }
}
