using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SyreTor.ModelBinders
{
    /// <summary>
    /// Binds an uploaded file from a multipart form (the field of the parameter's name, else the first file), or from an
    /// AJAX upload that sends the file itself as the request body and its name in the <c>qqfile</c> parameter or the
    /// <c>X-File-Name</c> header.
    /// </summary>
    public class ExtendedHttpPostedFileBaseModelBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var request = controllerContext.HttpContext.Request;

            // Once the request has multipart files, the request body is not read as a raw upload.
            if (request.Files.Count > 0)
            {
                var file = request.Files[bindingContext.ModelName];
                // && binds tighter than ||: a field that exists but is empty, with no content and
                // no file name, falls back to the first file.
                if (file == null || file.ContentLength == 0 && string.IsNullOrEmpty(file.FileName))
                    file = request.Files[0];
                return file;
            }

            // The query parameter takes precedence over the header.
            var fileName = request.QueryString["qqfile"] ?? request.Headers["X-File-Name"];
            // Returns null when there is no file name or no body.
            if (string.IsNullOrEmpty(fileName) || request.ContentLength <= 0)
                return null;

            // The name arrives URL-encoded: "my%20plan.pdf" becomes "my plan.pdf", and '+' also
            // becomes a space.
            fileName = HttpUtility.UrlDecode(fileName);
            // A missing type or the generic octet-stream tells nothing, so the type is taken from
            // the file extension.
            var contentType = string.IsNullOrEmpty(request.ContentType) || request.ContentType.StartsWith("application/octet-stream", StringComparison.OrdinalIgnoreCase)
                ? MimeMapping.GetMimeMapping(fileName)
                : request.ContentType;

            // The body is read into memory once, so ContentLength and SaveAs can use it again;
            // Position is reset so readers start at the first byte.
            var content = new MemoryStream();
            request.InputStream.CopyTo(content);
            content.Position = 0;
            return new StreamPostedFile(fileName, contentType, content);
        }

        /// <summary>A file received as the request body.</summary>
        public class StreamPostedFile : HttpPostedFileBase
        {
            private readonly Stream _content;

            public StreamPostedFile(string fileName, string contentType, Stream content)
            {
                // Drops any client path with either separator: "C:\docs\a.pdf" becomes "a.pdf".
                FileName = Path.GetFileName(fileName.Split('\\', '/').Last());
                ContentType = contentType;
                _content = content;
            }

            public override string FileName { get; }

            public override string ContentType { get; }

            public override int ContentLength => (int)_content.Length;

            public override Stream InputStream => _content;

            public override void SaveAs(string filename)
            {
                using (var target = File.Create(filename))
                {
                    // Rewinds first, so the whole file is written even after InputStream was read;
                    // File.Create overwrites an existing file.
                    _content.Position = 0;
                    _content.CopyTo(target);
                }
            }
        }
    }
}
