using System;
using System.Net;
using System.Web;
using System.Web.Mvc;

using Tallerel;

using SyreTor.ActionResults;

using RoomMate.Web.Booking;
using RoomMate.Web.Domain;
using RoomMate.Web.Helpers;
using RoomMate.Web.Tenancy;


namespace SyreTor.ActionFilters
{
    /// <summary>
    /// Attribute that provides authorization check of Insights token for APIs that are used in cooperation with Insights.
    /// If authorization fails, a forbidden status code is returned.
    /// </summary>
    public class RequireInsightsTokenAttribute : FilterAttribute, IAuthorizationFilter
    {
        /// <summary>
        /// The tenant is resolved when the filter runs, not at construction, so the parameterless
        /// form reads the tenant of the current request.
        /// </summary>
        private readonly Func<Tenant> _tenant;
        /// <summary>
        /// Instance initiation in absence of tenant. The current tenant is explicitly read while executing the filter.
        /// </summary>
        public RequireInsightsTokenAttribute()
            : this(Tenant.GetCurrentTenant)
        { }

        /// <summary>
        /// Instance initiation with explicit tenant
        /// </summary>
        /// <param name="tenant">The tenant to check claims of for authorization</param>
        public RequireInsightsTokenAttribute(Tenant tenant)
            : this(() => tenant)
        { }

        /// <summary>
        /// Bootstrapping the instance with explicit tenant resolution method.
        /// </summary>
        /// <param name="tenant">A method that explicitly provides the tenant to authorize for.</param>
        public RequireInsightsTokenAttribute(Func<Tenant> tenant)
        {
            _tenant = tenant;
        }

        private string GetInsightsTokenFromRequest(HttpRequestBase request)
        {
            try
            {
                // The header name is fixed. NameValueCollection.Get returns null when the header
                // is absent, and that null is passed on to verification.
                return request.Headers.Get("InsightsToken");
            }
            catch (Exception ex)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_275, "An error occurred while attempting to obtain insights token from request.", ex);
                // A failure while reading headers is logged and turned into an empty claim, so
                // verification still runs instead of throwing.
                return string.Empty;
            }
        }
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            var tenant = _tenant();
            var claim = GetInsightsTokenFromRequest(filterContext.HttpContext.Request);
            // The cast assumes the unscoped service is a BookingExchangeService; any other type
            // throws InvalidCastException here.
            var bookingService = (BookingExchangeService)tenant.CreateService(ServiceScope.Unscoped);

            // The token is always verified against this single group alias.
            const string defaultGroupAlias = "insights";

            bool isTokenValid = bookingService.VerifyAuthToken(defaultGroupAlias, claim);
            if (isTokenValid)
            {
                return;
            }

            Log.Info(UncategorizedLogEvents.Uncategorized_274, "Insights token validation failed for tenant: " + tenant.Name + ".");

            // Setting Result short-circuits the action; returning without setting it lets the
            // request through.
            filterContext.Result = new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
        }
    }
}
