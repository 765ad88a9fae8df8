/*
 * Directs requests to the right area and builds a Samsung display app package for the current
 * tenant. Index chooses between the tenant-manager login, the administration area and the public
 * display from the multi-tenant mode, the tenant context and the login state. Administration sends
 * a tenant with no configured data source to settings, and sends every other tenant to display
 * configuration. GenerateSamsungAppBundle copies a template folder to a temporary directory,
 * writes appconf.json with the tenant URL, zips the folder and returns the bytes. TreeMenu renders
 * the menu partial from a tab name and a tree location that is remembered in TempData.
 */
using SyreTor.Helpers;
using SyreTor.Security;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using System;
using System.IO;
using System.IO.Compression;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Tallerel.IO;
using SyreTor.ActionResults;

namespace RoomMate.Web.Controllers
{
    public class HomeController : Controller
    {
        private readonly IAuthenticationService _authenticationService;

        private readonly ITenantContext _tenantContext;

        public HomeController(IAuthenticationService authenticationService, ITenantContext tenantContext)
        {
            _authenticationService = authenticationService;
            _tenantContext = tenantContext;
        }

        public ActionResult Administration()
        {
            // Settings() and Displays() are called directly, and their redirect results are
            // returned; this action has no view of its own.
            if (!_tenantContext.GetTenant().HasDataSourceBeenConfigured)
            {
                return Settings();
            }

            return Displays();
        }

        public ActionResult Index()
        {
            // Outside a tenant in multi-tenant mode, a signed-in user goes to the tenant manager
            // and anyone else gets its login view. Inside a tenant, a logged-in administrator goes
            // to Administration and visitors go to Display.
            if (SyreTor.Constants.IsMultiTenant && !Tenant.IsInTenantContext())
            {
                if (User.Identity.IsAuthenticated)
                {
                    return RedirectToAction("Index", "TenantManager");
                }

                return View("~/Views/TenantManager/Login.cshtml", new TenantManagerLoginViewModel());
            }

            if (_authenticationService.IsUserLoggedIn())
            {
                return RedirectToAction("Administration", "Home");
            }
            
            return RedirectToAction("Index", "Display");
        }

        public ActionResult GenerateSamsungAppBundle()
        {
            var tenant = Tenant.GetCurrentTenant();
            if (tenant == null)
            {
                return HttpStatusCodeActionResult.NotFound;
            }
            string tempPath = string.Empty;
            try
            {
                // The path is the system temp folder, then "tenant_<name>_", then a new GUID. For
                // example, tenant "demo" gives …\tenant_demo_\<guid>, so parallel requests for one
                // tenant use separate folders.
                tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tenant_" + tenant.Name + "_", Guid.NewGuid().ToString());
                // The package folder sits inside tempPath, and the zip is written beside it in
                // tempPath, so the archive does not include itself.
                var outputFolder = System.IO.Path.Combine(tempPath, "TallerelDisplay");
                Directory.CreateDirectory(outputFolder);

                var inputFolder = new DirectoryPath(System.Web.HttpContext.Current.Server.MapPath("~/SamsungApp/TallerelDisplay"));
                var tempDirectory = new DirectoryPath(tempPath);
                var destinationFolderInfo = new DirectoryPath(outputFolder);

                inputFolder.CopyTo(destinationFolderInfo);

                FilePath appconfFile = destinationFolderInfo.GetFile("appconf.json");

                var serializer = new JavaScriptSerializer();
                // appconf.json holds a single property, {"url": tenant.Url}.
                var appconfJson = serializer.Serialize(new { url = tenant.Url });
                appconfFile.WriteAllText(appconfJson);

                System.IO.Compression.ZipFile.CreateFromDirectory(destinationFolderInfo.Path, System.IO.Path.Combine(tempDirectory.Path, "TallerelDisplay.zip"));

                // The zip is read fully into memory before the finally block deletes the folder,
                // so the response no longer needs the files.
                return new FileContentResult(System.IO.File.ReadAllBytes(System.IO.Path.Combine(tempDirectory.Path, "TallerelDisplay.zip")), "application/octet-stream");
            }
            finally
            {
                // The recursive delete runs whether the package was built or an exception was
                // thrown.
                Directory.Delete(tempPath, true);
            }
        }

        public ActionResult InvalidTenantName()
        {
            return View();
        }

        public ActionResult Rooms()
        {
            return RedirectToAction("Index", "Rooms");
        }

        public ActionResult Displays()
        {
            return RedirectToAction("Index", "DisplayConfiguration");
        }

        public ActionResult Settings()
        {
            return RedirectToAction("Service", "Settings");
        }

        public ActionResult Analytics()
        {
            return RedirectToAction("Index", "Analytics");
        }

        public ActionResult TreeMenu(string tab)
        {
            // The location comes from the request, then from the previous TempData value, then
            // defaults to empty. Storing it back lets later calls without it reuse it. An empty
            // location gives the default TreeMenuId, and an unknown tab name makes Enum.Parse
            // throw.
            var treeLocation = this.BindFromRequest("TreeLocation") ?? TempData["TreeLocation"] as string ?? "";
            TempData["TreeLocation"] = treeLocation;
            Tab t = (Tab)Enum.Parse(typeof(Tab), tab);
            TreeMenuId m = string.IsNullOrEmpty(treeLocation) ? default(TreeMenuId) : (TreeMenuId)Enum.Parse(typeof(TreeMenuId), treeLocation);
            return View("_TreeMenu", new TreeMenuViewModel { Tab = t, MenuId = m });
        }

        public ActionResult ValidationErrorPage()
        {
            return View();
        }
    }
}
