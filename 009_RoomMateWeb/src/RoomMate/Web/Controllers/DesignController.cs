/*
 * Serves design assets such as CSS and images for display screens, with HTTP and in-memory
 * caching. Get sets browser cache headers, then memoizes GetContent's result in the shared
 * IMemoryCache, keyed by tenant name plus the full relative path including any query. GetContent
 * drops the query and refuses ".." segments. It then resolves the file through GetAssetFilePath,
 * which tries the tenant's custom design first, then the shared design, then a "base" variant.
 * Non-CSS files are sent as bytes, while CSS is passed through RenderCss so that its "../"
 * references route back through Get. A non-empty query part counts as a file hash and earns
 * 365-day caching instead of 7 days.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SyreTor.ActionResults;
using SyreTor.Commons;
using SyreTor.Models;
using RoomMate.Web.Tenancy;
using Microsoft.Extensions.Caching.Memory;

using Tallerel.IO;

namespace RoomMate.Web.Controllers
{
    public class DesignController : Controller
    {
        readonly Tenant _tenant;
        private readonly IMemoryCache _memoryCache;
        /// <summary>
        /// Used for both the browser max-age and the memory-cache expiry when the path has a
        /// non-empty query part.
        /// </summary>
        private readonly TimeSpan _hashedCacheDuration = TimeSpan.FromDays(365);
        private readonly TimeSpan _unhashedCacheDuration = TimeSpan.FromDays(7);

        public DesignController(Tenant tenant, IMemoryCache memoryCache)
        {
            _tenant = tenant;
            _memoryCache = memoryCache;
        }

        public ActionResult Get(string relativePath)
        {
            // Holds the text after the first '?': "Room/a/css/site.css?abc" gives "abc". A path
            // without '?' gives null.
            var hasFileHash = relativePath?.Contains("?") == true ? relativePath.Split('?')[1] : null;

            if (relativePath == null)
                return HttpStatusCodeActionResult.NotFound;

            Response.Cache.SetMaxAge(hasFileHash == null || string.IsNullOrEmpty(hasFileHash) ? _unhashedCacheDuration : _hashedCacheDuration);
            Response.Cache.SetCacheability(HttpCacheability.Public);

            // The cached value is the ActionResult itself, so a NotFound result is also kept for
            // the whole cache duration.
            return _memoryCache.GetOrCreate(_tenant.Name + "/" + relativePath, entry => // one memory cache serves every tenant
            {
                entry.SetAbsoluteExpiration(hasFileHash == null || string.IsNullOrEmpty(hasFileHash) ? _unhashedCacheDuration : _hashedCacheDuration);
                return GetContent(relativePath);
            });
        }

        private ActionResult GetContent(string relativePath)
        {
            // The query part only feeds the cache key and duration, and is removed before the file
            // lookup.
            relativePath = relativePath.Contains("?") ? relativePath.Split('?')[0] : relativePath;

            // Splits on both slash kinds and trims each segment, so a request cannot name a parent
            // directory with "..".
            if (relativePath.Split('/', '\\').Any(segment => segment.Trim() == ".."))
                return HttpStatusCodeActionResult.NotFound;

            var path = GetAssetFilePath(relativePath);

            if (!path.Exists)
                return HttpStatusCodeActionResult.NotFound;

            // Only text/css gets rewritten, and every other inferred content type is returned as
            // the raw file bytes.
            var contentType = Request.InferRequestedContentType();

            if (contentType != "text/css")
                return new FileContentResult(path.ReadAllBytes(), contentType);


            var css = RenderCss(path, relativePath);

            return new ContentResult
            {
                Content = css,
                ContentType = contentType
            };
        }

        private FilePath GetAssetFilePath(string relativePath)
        {
            // The first path segment must name a DisplayScreenType, otherwise Enum.Parse throws. A
            // path with no '/' gives IndexOf -1, and Substring then throws.
            var screenType = (DisplayScreenType)Enum.Parse(typeof(DisplayScreenType), relativePath.Substring(0, relativePath.IndexOf('/')));

            if (_tenant.Designs.HasCustomDesigns(screenType))
            {
                // A custom file is used only if it exists; otherwise lookup falls through to the
                // shared design folder.
                var path = Paths.GetCustomDesignPath(_tenant).GetFile(relativePath);

                if (path.Exists)
                    return path;
            }

            if (!Paths.SharedDesignPath.GetFile(relativePath).Exists)
            {
                // For five segments, "Room/Default/dark/css/site.css" becomes
                // "Room/Default/base/css/site.css". That fallback is returned without an existence
                // check, so GetContent's Exists test decides NotFound.
                var segments = relativePath.Split('/');

                if (segments.Length == 5)
                {
                    var basePath = string.Join("/", segments[0], segments[1], "base", segments[3], segments[4]);
                    return Paths.SharedDesignPath.GetFile(basePath);
                }
            }

            return Paths.SharedDesignPath.GetFile(relativePath);
        }

        private string RenderCss(FilePath path, string relativePath)
        {
            var getImageUrl = Url.Action("Get", "Design");
            // The path must contain "/css/", matched case-insensitively. Without it the index is
            // -1 and Substring throws.
            var index = relativePath.ToLower().IndexOf("/css/", StringComparison.Ordinal);
            var assetPath = relativePath.Substring(0, index) + "/";
            // For "Room/x/css/site.css", with Url.Action returning "/Design/Get", the prefix is
            // "/Design/Get?relativePath=Room/x/".
            var match = getImageUrl + "?relativePath=" + assetPath;

            var contents = path.OpenRead().ReadAllText(true);
            // Every "../" is replaced, so "../img/logo.png" becomes
            // "/Design/Get?relativePath=Room/x/img/logo.png" and is fetched through Get again.
            return contents.Replace("../", match);
        }
    }
}
