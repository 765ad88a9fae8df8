using System;
using System.Web;

namespace SyreTor
{
    public static class HttpCookieCollectionExtensions
    {
        /// <summary>The cookie of that name when the collection has it with a value.</summary>
        public static bool TryGetCookie(this HttpCookieCollection cookies, string name, out HttpCookie cookie)
        {
            // A cookie that exists with an empty value counts as absent, and cookie is always null
            // when false is returned.
            cookie = cookies.Get(name);
            if (cookie != null && !string.IsNullOrEmpty(cookie.Value))
                return true;

            cookie = null;
            return false;
        }
    }
}

namespace SyreTor.Commons
{
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// The content type of the file the request asks for, from its file name: the <c>relativePath</c> parameter
        /// (how files are served by an action, e.g. Design/Get?relativePath=...), else the last part of the URL path.
        /// </summary>
        public static string InferRequestedContentType(this HttpRequestBase request)
        {
            // The relativePath value can carry its own query string, which is cut at '?' so only
            // the file name decides the type.
            var fileName = request.QueryString["relativePath"];
            if (string.IsNullOrEmpty(fileName))
                fileName = request.Path;
            else if (fileName.IndexOf('?') >= 0)
                fileName = fileName.Substring(0, fileName.IndexOf('?'));

            // LastIndexOfAny gives -1 when there is no separator, so +1 takes the whole name;
            // "img\logo.png" gives "logo.png".
            var lastPart = fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            return MimeMapping.GetMimeMapping(lastPart);
        }
    }
}
