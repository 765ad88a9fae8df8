/*
 * Builds URLs for the web application: its root from a request, absolute forms of app-relative
 * paths, image paths, and one fixed site address.
 */
using System;
using System.Web;

namespace SyreTor
{
    public static class AppHelper
    {
        public static string ApplicationUrl()
        {
            return ApplicationUrl(new HttpRequestWrapper(HttpContext.Current.Request));
        }

        public static string ApplicationUrl(HttpRequestBase request)
        {
            // The trailing slash keeps the application path a directory. With application path
            // "/app", the result is the request's scheme and host followed by "/app/".
            return new Uri(request.Url, VirtualPathUtility.AppendTrailingSlash(request.ApplicationPath)).ToString();
        }

        public static string ToAbsolutePathConverter(string virtualPath)
        {
            return VirtualPathUtility.ToAbsolute(virtualPath);
        }

        public static string ImageUrl(string imageName)
        {
            return ToAbsolutePathConverter("~/Content/Images/" + imageName);
        }

        public static string TallerelUrl()
        {
            return "https://www.tallerel.com/";
        }
    }
}
