/*
 * Lists, deletes and saves the image files in a tenant's images folder. Names passed in are cut to
 * their last segment with Path.GetFileName before use, so reads and writes stay in that folder. An
 * upload is written only when both its content type and its extension are on the allow lists,
 * which compare case-insensitively. Failed deletes and saves are logged and reported as false;
 * only a null upload or one with no name throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using SyreTor.Services;
using Tallerel;
using Tallerel.IO;

namespace RoomMate.Web.Tenancy
{

    /// <summary>
    /// IO.file based image manager used to list, save, and delete images from a tenant
    /// </summary>
    public class TenantImageManager : IResourceImageManager
    {
        private readonly Tenant _tenant;
        private static readonly HashSet<string> MimeTypeWhiteList = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        {
            "image/png",
            "image/x-png",
            "image/jpeg",
            "image/jpg",
            "image/pjpeg",
            "image/gif",
            "image/tiff",
            "image/bmp",
            "image/x-xbitmap",
        };
        private static readonly HashSet<string> ExtensionWhiteList = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        {
            ".png",
            ".jpg",
            ".jpeg",
            ".jpe",
            ".jfif",
            ".gif",
            ".tif",
            ".tiff",
            ".bmp",
            ".xbm",
        };

        public TenantImageManager(Tenant tenant)
        {
            _tenant = tenant;
        }

        public string[] FileNames
        {
            get
            {
                DirectoryPath imageFolder = Paths.GetImagesPath(_tenant);
                if (!imageFolder.Exists)
                {
                    // A missing folder yields an empty list and is not created.
                    return new string[0];
                }
                return imageFolder.GetFiles().Select(x => x.FileName).ToArray();
            }
        }
        public bool DeleteImage(string imageFileName)
        {
            try
            {
                // "a/b/logo.png" becomes "logo.png" inside the tenant folder.
                Paths.GetImagesPath(_tenant).GetFile(Path.GetFileName(imageFileName)).Delete();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_370, ToString() + ": Could not delete image: " + imageFileName, ex);
                return false;
            }
        }

        public bool SaveFile(HttpPostedFileBase file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }
            if (string.IsNullOrEmpty(file.FileName))
            {
                throw new ArgumentException("File must have a name", "file.FileName");
            }
            // An empty upload is refused without logging.
            if (file.ContentLength == 0)
            {
                return false;
            }
            // Both checks must pass: "logo.PNG" sent as "image/png" is accepted, "logo.png" sent
            // as "text/plain" is not.
            if (!MimeTypeWhiteList.Contains(file.ContentType) || !ExtensionWhiteList.Contains(Path.GetExtension(Path.GetFileName(file.FileName))))
            {
                return false;
            }
            try
            {
                // The path is converted to a string through FileSystemPath because SaveAs takes a
                // string.
                var fileName = (string)(FileSystemPath)Paths.GetImagesPath(_tenant).GetFile(Path.GetFileName(file.FileName));
                file.SaveAs(fileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_371, "Could not save resource image: " + file.FileName, ex);
            }

            return false;
        }
    }
}
