using System;
using System.Web;

namespace SyreTor.Services.Impl
{
    /// <summary>Reads cookies of the current request and sets them on its response (kept for a year, readable by the pages' scripts).</summary>
    public class CookieService : ICookieService
    {
        private readonly IHttpContextProvider _httpContextProvider;

        public CookieService(IHttpContextProvider httpContextProvider)
        {
            _httpContextProvider = httpContextProvider;
        }

        public void SetValueFromCookie(string cookie, string value)
        {
            var context = _httpContextProvider.Current;
            // Outside a request, setting does nothing and reading gives null.
            if (context == null)
                return;

            // The expiry counts from server local time. Path "/" makes the cookie reach every page
            // of the site.
            var httpCookie = new HttpCookie(cookie, value) { Expires = DateTime.Now.AddYears(1), Path = "/" };
            context.Response.Cookies.Set(httpCookie);
            // what is set now is what this request reads from here on
            context.Request.Cookies.Set(httpCookie);
        }

        public string GetValueFromCookie(string cookie)
        {
            return _httpContextProvider.Current?.Request.Cookies[cookie]?.Value;
        }
    }
}
