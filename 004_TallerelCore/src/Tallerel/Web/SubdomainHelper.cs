/*
 * Tests a subdomain label and whether it is reserved, ignoring case both times. A valid label is 1
 * to 63 letters, digits or hyphens, with no hyphen at either end.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tallerel.Web
{
    public static class SubdomainHelper
    {
        private static readonly Regex ValidSubdomain = new Regex("^[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?$", RegexOptions.IgnoreCase);
        private static readonly string[] ReservedSubdomains = { "admin", "www", "api", "mail", "ftp", "smtp" };

        public static bool IsSubdomainValid(string subdomain) => subdomain != null && ValidSubdomain.IsMatch(subdomain);

        public static bool IsReservedSubdomain(string subdomain) => ReservedSubdomains.Contains(subdomain, StringComparer.OrdinalIgnoreCase);
    }
}
