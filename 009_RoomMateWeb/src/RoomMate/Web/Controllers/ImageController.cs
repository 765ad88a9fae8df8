/*
 * Serves, deletes and uploads images for the current tenant. Get reads files directly from the
 * tenant's images folder. Delete and Upload require login and hand the work to
 * IResourceImageManager. Both return small status responses for the page's scripts.
 */
using SyreTor.ActionResults;
using SyreTor.ModelBinders;
using SyreTor.Services;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Tenancy;
using System.Web;
using System.Web.Mvc;

namespace RoomMate.Web.Controllers
{
    public class ImageController : Controller
    {
        private readonly IResourceImageManager _resourceImageManager;

        public ImageController(IResourceImageManager imageManager)
        {
            _resourceImageManager = imageManager;
        }

        [HttpPost]
        public ActionResult GetImageUsageCount()
        {
            return new JsonResult { Data = 1 };
        }

        public ActionResult Get(string id)
        {
            // id must be a bare file name: "a.png" passes, but "sub/a.png" or "../a.png" changes
            // under GetFileName and returns 404 before any path is built.
            if (string.IsNullOrEmpty(id) || System.IO.Path.GetFileName(id) != id)
            {
                return HttpStatusCodeActionResult.NotFound;
            }


            var file = Paths.GetImagesPath(Tenant.GetCurrentTenant()).GetFile(id);
            if (!file.Exists)
            {
                return HttpStatusCodeActionResult.NotFound;
            }

            // The content type comes from the extension without its dot; for example, ".png" gives
            // "image/png".
            return new FileStreamResult(file.OpenRead(), "image/" + file.GetExtension().Substring(1));
        }

        [RequireLogin]
        [HttpPost]
        public ActionResult Delete()
        {
            string imageName = Request.Form["imageName"];
            _resourceImageManager.DeleteImage(imageName);

            return new AjaxStatusResult(AjaxStatusResult.Result.Success);
        }

        [RequireLogin]
        [HttpPost]
        public ActionResult Upload([ModelBinder(typeof(ExtendedHttpPostedFileBaseModelBinder))] HttpPostedFileBase file)
        {
            bool result = false;

            if (file != null)
            {
                result = _resourceImageManager.SaveFile(file);
            }

            // The JSON is built by hand: {"success":true} when SaveFile succeeds, and false when
            // it fails or no file was posted.
            return new StringResult("{\"success\":" + System.Convert.ToString(result).ToLower() + "}");
        }
    }
}
