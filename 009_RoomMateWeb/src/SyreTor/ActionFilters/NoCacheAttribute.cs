/*
 * Sets overlapping cache directives just before the result is written, so caches that honour only
 * some of them still fetch a fresh copy.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace SyreTor.ActionFilters
{
    /// <summary>Tells browsers and proxies not to keep the action's response.</summary>
    public class NoCacheAttribute : ActionFilterAttribute
    {
        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            var cache = filterContext.HttpContext.Response.Cache;
            // A past expiry covers caches that read only Expires.
            cache.SetExpires(DateTime.UtcNow.AddDays(-1));
            cache.SetValidUntilExpires(false);
            cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
            cache.SetCacheability(HttpCacheability.NoCache);
            cache.SetNoStore();

            base.OnResultExecuting(filterContext);
        }
    }
}
