/*
 * Turns a zip archive into an MVC file download. The archive is saved to an in-memory buffer, and
 * its bytes become the response body with the zip content type and the given file name.
 */
using System.IO;
using System.Web.Mvc;

namespace Tallerel.IO
{
    public static class ZipFileExtensions
    {
        /// <summary>The archive as a download named <paramref name="fileName"/>.</summary>
        public static FileContentResult ToFileContentResult(this ZipFile zipFile, string fileName)
        {
            using (var stream = new MemoryStream())
            {
                zipFile.Save(stream);
                return new FileContentResult(stream.ToArray(), "application/zip") { FileDownloadName = fileName };
            }
        }
    }
}
