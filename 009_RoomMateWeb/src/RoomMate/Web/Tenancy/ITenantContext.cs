/*
 * Returns either every tenant or the current one.
 */
using System.Collections.Generic;

namespace RoomMate.Web.Tenancy
{
    public interface ITenantContext
    {
        IEnumerable<Tenant> GetAllTenants();
        Tenant GetTenant();
    }
}
