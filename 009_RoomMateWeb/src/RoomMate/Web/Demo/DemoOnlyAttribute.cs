/*
 * MVC authorization filter: a request whose user is not in the demo role gets a 403 Forbidden
 * result, and the action does not run.
 */
using System.Net;
using System.Security.Principal;
using System.Web.Mvc;
using SyreTor.ActionResults;

namespace RoomMate.Web.Demo
{
    public class DemoOnlyAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            if (!filterContext.HttpContext.User.IsInDemoRole())
            {
                filterContext.Result = new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }
        }
    }
}
