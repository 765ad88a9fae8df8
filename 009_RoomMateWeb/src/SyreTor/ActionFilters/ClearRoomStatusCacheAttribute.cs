/*
 * MVC action filter that, before a decorated action runs, removes the current tenant's room status
 * entry from the distributed cache.
 */
using System.Web.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Tallerel;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;

namespace SyreTor.ActionFilters
{
    public class ClearRoomStatusCacheAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var cache = IoC.Resolve<IDistributedCache>();
            // The key is built from the tenant name, so other tenants' cached entries stay
            // untouched.
            cache.Remove(SharedCacheKeys.GetRoomStatus(Tenant.GetCurrentTenant().Name));

            base.OnActionExecuting(filterContext);
        }
    }
}
