using System;
using System.Web;
using RoomMate.Web.Tenancy;
using Tallerel.IO;

namespace RoomMate.Web
{
    /// <summary>
    /// The folders of the site and of each tenant. Site folders are virtual paths mapped through <see cref="Server"/>
    /// (set at start from the running application), else below the program's folder.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// Null until start-up sets it; while null, MapPath builds paths below the AppDomain base
        /// directory.
        /// </summary>
        public static HttpServerUtilityBase Server { get; set; }

        /// <summary>All stored data: the single tenant's files, or one <c>tenant_&lt;name&gt;</c> folder per tenant.</summary>
        public static DirectoryPath StoragePath => MapPath("~/App_Data");

        /// <summary>
        /// The tenant manager's own data, kept apart from the tenant folders.
        /// </summary>
        public static DirectoryPath TenantManagerStoragePath => StoragePath.Combine("TenantManager");

        /// <summary>The display designs that ship with the site (per screen type, design and sub-design).</summary>
        public static DirectoryPath SharedDesignPath => MapPath("~/Designs");

        /// <summary>The Razor views that lay out a display screen.</summary>
        public static DirectoryPath DisplayLayoutPath => MapPath("~/Views/Display/Layout");

        public static DirectoryPath DefaultSampleImagesPath => MapPath("~/Content/SampleImages/Default");

        public static DirectoryPath DemoSampleImagesPath => MapPath("~/Content/SampleImages/Demo");

        /// <summary>A tenant's own display designs (folder name as the XML storage migrations create it).</summary>
        public static DirectoryPath GetCustomDesignPath(Tenant tenant) => tenant.StoragePath.Combine("Design");

        /// <summary>A tenant's images: logos, backgrounds, room photos (folder name as the XML storage migrations create it).</summary>
        public static DirectoryPath GetImagesPath(Tenant tenant) => tenant.StoragePath.Combine("images");

        private static DirectoryPath MapPath(string virtualPath)
        {
            if (Server != null)
                return new DirectoryPath(Server.MapPath(virtualPath));

            // The leading "~" and "/" are trimmed because Path.Combine returns a rooted second
            // part unchanged, dropping the base directory. For example, "~/App_Data" becomes
            // BaseDirectory plus "App_Data".
            return new DirectoryPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.TrimStart('~', '/')));
        }
    }
}
