/*
 * Authorizes only users in the TenantAdmin role and sends any failing request to
 * TenantManager/Login instead of the default unauthorized response.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace RoomMate.Web.ActionFilters
{
    public class RequireTenantAdminAttribute : AuthorizeAttribute
    {
        public RequireTenantAdminAttribute()
        {
            Roles = "TenantAdmin";
        }

        /// <summary>
        /// AuthorizeAttribute calls this for anonymous users and for signed-in users without the
        /// role alike.
        /// </summary>
        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext) 
        {
            filterContext.Result = RedirectToAction("Login", "TenantManager");
        }

        private static RedirectToRouteResult RedirectToAction(string action, string controller)
        {
            return new RedirectToRouteResult(new RouteValueDictionary(new { action, controller }));
        }
    }
}
