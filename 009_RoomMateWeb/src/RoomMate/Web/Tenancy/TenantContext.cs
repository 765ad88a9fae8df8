using System.Collections.Generic;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Tenancy
{
    /// <summary>
    /// Delegates to the static Tenant members, so callers can depend on ITenantContext instead.
    /// </summary>
    public class TenantContext : ITenantContext
    {
        /// <summary>
        /// Get the current tenant. May retrieve from cache.
        /// </summary>
        /// <returns>The current tenant.</returns>
        public Tenant GetTenant()
        {
            return Tenant.GetCurrentTenant();
        }

        public IEnumerable<Tenant> GetAllTenants()
        {
            return Tenant.GetAllTenants();
        }
    }
}
