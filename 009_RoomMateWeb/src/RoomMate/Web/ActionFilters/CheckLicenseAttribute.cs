/*
 * Runs before MVC actions it is applied to, skipping child actions, actions or controllers marked
 * with SkipCheckLicenseAttribute, unauthenticated requests, AJAX requests and requests with no
 * current tenant. For the rest it loads the tenant's license, validates it and stores the result
 * under "LicenseMessages" in HttpContext.Items. Any stop message replaces the action with a
 * redirect to License/Index.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using RoomMate.Web.License;
using SyreTor.Services;
using RoomMate.Web.Tenancy;


namespace RoomMate.Web.ActionFilters
{
    [Authorize]
    public class CheckLicenseAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.IsChildAction)
                return;

            // Passing true also finds the marker when it is inherited from a base class.
            var hasSkipCheckLicenseAttributeOnMethod =
                filterContext.ActionDescriptor.IsDefined(typeof(SkipCheckLicenseAttribute), true);

            var hasSkipCheckLicenseAttributeOnController =
                filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(SkipCheckLicenseAttribute), true);

            if (hasSkipCheckLicenseAttributeOnMethod || hasSkipCheckLicenseAttributeOnController)
                return;

            var httpRequest = filterContext.HttpContext.Request;

            if (!httpRequest.IsAuthenticated)
                return;

            if (httpRequest.IsAjaxRequest())
                return;

            var tenant = Tenant.GetCurrentTenant();

            if (tenant == null)
                return;

            var licenseManager = LicenseManager.Load(tenant);
            var result = licenseManager.Validate();

            // Stored before the redirect decision, so warning-only results stay available to later
            // code in the same request.
            filterContext.HttpContext.Items["LicenseMessages"] = result;

            // Setting Result means the action does not run.
            if (result.HasStopMessages)
                filterContext.Result = GetRedirectResult("Index", "License");
        }


        private static ActionResult GetRedirectResult(string action, string controller)
        {
            return new RedirectToRouteResult(
                new RouteValueDictionary(
                    new {action, controller}));
        }
    }
}
