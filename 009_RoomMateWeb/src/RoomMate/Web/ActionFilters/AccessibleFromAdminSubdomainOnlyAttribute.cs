/*
 * Action filter that answers 404 Not Found, so the action never runs, unless the request's host
 * can be read and is a tenant-manager host.
 */
using System.Net;
using System.Web.Mvc;
using SyreTor;
using Tallerel.Web;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.ActionFilters
{
    public class AccessibleFromAdminSubdomainOnlyAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var hostName = filterContext.HttpContext.GetHost();

            // A missing host fails the check just like a non-manager host.
            if (hostName == null || !hostName.IsTenantManagerUrlContext())
            {
                filterContext.Result = new HttpStatusCodeResult(HttpStatusCode.NotFound);
            }
        }
    }
}
