/*
 * Reads the host of the current request or of a given one, and picks a subdomain out of a host
 * name.
 */
using System;
using System.Net;
using System.Web;

namespace Tallerel.Web
{
    public static class HttpContextUtils
    {
        public static Uri GetCurrentUrl() => HttpContext.Current?.Request.Url;

        public static string GetHost() => GetCurrentUrl()?.Host;

        public static string GetHost(this HttpContextBase context) => context.Request.Url?.Host;

        public static string GetSubdomain(string host)
        {
            if (string.IsNullOrEmpty(host) || IPAddress.TryParse(host, out _))
                return null;

            var labels = host.Split('.');
            // A host needs three or more labels to have a subdomain: "a.b.com" gives "a" and
            // "b.com" gives null. IP addresses were already refused above.
            return labels.Length > 2 ? labels[0] : null;
        }
    }
}
