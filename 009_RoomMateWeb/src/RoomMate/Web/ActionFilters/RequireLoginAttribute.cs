/*
 * Lets authenticated users reach the action. Any other request goes to Account/LogOn, with the
 * full requested URL in the redirectUrl route value, or null when the request has no URL.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace RoomMate.Web.ActionFilters
{
	public class RequireLoginAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			var contextUser = filterContext.HttpContext.User;

			if (contextUser.Identity.IsAuthenticated)
			{
				base.OnActionExecuting(filterContext);
				return;
			}

		    Uri URL = filterContext.RequestContext.HttpContext.Request.Url;
			// Setting Result means the action does not run. The base handler is called only on the
			// authenticated path.
			filterContext.Result = RedirectToAction("LogOn", "Account", URL != null ? URL.ToString() : null);
		}

		private static RedirectToRouteResult RedirectToAction(string action, string controller, string redirectUrl)
		{
			return new RedirectToRouteResult(new RouteValueDictionary(
				new
				{
					action,
					controller,
					redirectUrl
				}));
		}
	}
}
