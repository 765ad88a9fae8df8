/*
 * Builds and caches the display designs for one tenant's screens. Whether the tenant has its own
 * design folder for a screen type is looked up once per instance and remembered until Refresh
 * clears it. Designs without a custom folder are rendered once and kept in a static cache shared
 * by every instance, keyed by screen type and style id, unless design caching is turned off. Each
 * design gets a checksum that begins with a value computed once from all Razor layout files, so it
 * changes when those views change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using SyreTor.Models;
using RoomMate.Web.Domain;
using Tallerel;
using Tallerel.Cryptography;
using Tallerel.IO;

namespace RoomMate.Web.Tenancy
{
    public class TenantDesignInfo
    {
        private readonly DirectoryPath _tenantCustomDesignPath;
        private readonly Dictionary<DisplayScreenType, bool> _hasCustomDesignForScreenType = new Dictionary<DisplayScreenType, bool>();

        /// <summary>
        /// Static, so one entry per key serves every tenant; type X with StyleId 7 is stored under
        /// "X_7".
        /// </summary>
        private static readonly ConcurrentDictionary<string, DisplayDesign> SharedDesigns = 
                                new ConcurrentDictionary<string, DisplayDesign>();

        public TenantDesignInfo(DirectoryPath tenantCustomDesignPath)
        {
            _tenantCustomDesignPath = tenantCustomDesignPath ?? throw new ArgumentNullException(nameof(tenantCustomDesignPath));
        }

        public bool HasCustomDesigns(DisplayScreenType type)
        {
            // Dictionary is not thread-safe, so reads and writes share this lock; a false result
            // is cached too, so a folder created later is only seen after Refresh.
            lock (_hasCustomDesignForScreenType)
            {
                if (!_hasCustomDesignForScreenType.TryGetValue(type, out var result))
                {
                    result = _tenantCustomDesignPath.Combine(type.ToString()).Exists;
                    _hasCustomDesignForScreenType[type] = result;
                }
                return result;
            }
        }

        /// <summary>
        /// Resets cache, so that changes to views can take effect
        /// </summary>
        public void Refresh()
        {
            lock (_hasCustomDesignForScreenType)
            {
                _hasCustomDesignForScreenType.Clear();
            }
        }

        public DisplayDesign GetDisplayDesign(DisplayScreenType type, DesignStyle style, System.Web.Mvc.UrlHelper urlHelper)
        {
            // Custom designs, or disabled caching, skip the shared cache and are rendered on every
            // call.
            if (!SyreTor.Constants.EnableDesignCaching || HasCustomDesigns(type))
            {
                return RenderDesign(type, style, urlHelper);
            }
            // GetOrAdd may run the factory more than once under concurrent calls but keeps one
            // result, and later callers get a design built with the first caller's urlHelper.
            return SharedDesigns.GetOrAdd($"{type.ToString()}_{style.StyleId}", s => RenderDesign(type, style, urlHelper));
        }

        private DisplayDesign RenderDesign(DisplayScreenType type, DesignStyle style, System.Web.Mvc.UrlHelper urlHelper)
        {
            var renderer = new DisplayDesignRenderer(_tenantCustomDesignPath, Paths.SharedDesignPath, urlHelper.Action("Get", "Design"), urlHelper.TenantImagesPath());

            var result = renderer.Render(type, style);
            // For razor checksum "abc" and contents checksum "def" this yields "abc_def"; custom
            // designs get just "abc".
            result.Checksum = DisplayLayoutRazorChecksum 
                + (HasCustomDesigns(type) ? string.Empty : "_" + result.ComputeContentsChecksum());
            return result;
        }

        /// <summary>
        /// Checksum of all Razor views in the display layout folder
        /// </summary>
        private static readonly string DisplayLayoutRazorChecksum;

        static TenantDesignInfo()
        {
            try
            {
                var contents = new List<byte>();
                // Ordering by path keeps the byte sequence, and so the CRC, the same for the same
                // files.
                foreach (var file in Paths.DisplayLayoutPath.GetFiles("*.cshtml").OrderBy(x => x.Path))
                {
                    contents.AddRange(file.ReadAllBytes());
                }

                DisplayLayoutRazorChecksum = Hash.ComputeCrc32Hash(contents.ToArray());
            }
            catch (Exception ex)
            {
                Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_369, "Razor checksum calculation failed. Using timestamp instead." ,ex);
                // The tick count differs on every start, so checksums built on it change each time
                // the type loads.
                DisplayLayoutRazorChecksum = DateTime.Now.Ticks.ToString();
            }
        }
    }
}
