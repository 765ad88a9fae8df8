/*
 * Serves the administration pages for managing tenants. These pages list and filter tenants,
 * create trial tenants, edit activation codes and application messages, view and edit tenant
 * files, change licenses and custom designs, set feature toggles, and log the tenant administrator
 * in and out. Most actions look up a tenant by name through the static Tenant API, act on it, put
 * a message in TempData["alert"] and redirect to Index, which in turn redirects to List.
 * Repository work goes through one data repository that each controller instance creates and
 * disposes, while cache clearing goes through the injected repository cache. Per-tenant feature
 * toggles are stored only where they differ from the feature's default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Tallerel;
using Tallerel.Collections;
using Tallerel.Cryptography;
using Tallerel.IO;
using Tallerel.Logging;
using Tallerel.Utils;
using SyreTor.Models;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Data;
using RoomMate.Web.Data.Caching;
using RoomMate.Web.Domain;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.License;
using RoomMate.Web.Migration;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Controllers
{
    using FeatureToggle = RoomMate.Web.FeatureToggles.FeatureToggle; // the stubbed FeatureToggle library holds a namespace of this name
    /// <summary>
    /// Both filters apply to every action below; only Login and its POST carry AllowAnonymous.
    /// </summary>
    [RequireTenantAdmin]
    [AccessibleFromAdminSubdomainOnly]
    public class TenantManagerController : Controller
    {
        private readonly ITenantContext _tenantContext;
        private readonly IRepositoryCache _repositoryCache;
        /// <summary>
        /// Created by the helper rather than injected, so this controller owns it and releases it
        /// in Dispose.
        /// </summary>
        private readonly IDataRepository _dataRepository;

        public TenantManagerController(ITenantContext tenantContext, IRepositoryCache repositoryCache)
        {
            _tenantContext = tenantContext;
            _repositoryCache = repositoryCache;
            _dataRepository = TenantManagerHelper.CreateDataRepository();
        }

        public ActionResult Index()
        {
            // Index has no view of its own; these route values go into the query string, where
            // model binding can map them onto the TenantListFilter argument of List, so the
            // default listing asks for every stage, status and license.
            return RedirectToAction("List", new { stage = "All", status="All", license="All" });
        }

        public ActionResult List(TenantListFilter filter)
        {
            var model = new TenantManagementViewModel
            {
                Tenants = _tenantContext.GetAllTenants().ToList()
            };

            // The return value of Apply is not used, so the filter has to change model.Tenants in
            // place for the view to see a filtered list; ToList gives the model its own list to
            // change.
            filter.Apply(model.Tenants);

            return View(model);
        }

        public ActionResult Messages()
        {
            return View(_dataRepository.GetTenantApplicationMessages());
        }

        [ActionName("Messages")]
        [HttpPost]
        public ActionResult MessagesPost(string message)
        {
            // Every existing message is removed before the new one is added, which leaves the
            // posted text as the only message; an empty text still replaces the old ones.
            foreach (var x in _dataRepository.GetTenantApplicationMessages())
            {
                _dataRepository.RemoveTenantApplicationMessage(x);
            }

            var tam = new TenantApplicationMessage {Text = message};
            _dataRepository.AddTenantApplicationMessage(tam);
            TempData["alert"] = "Message was successfully added";
            return RedirectToAction("Messages");
        }

        [HttpPost]
        public ActionResult DeleteMessage(int id)
        {
            // An unknown id is ignored, and the response is empty whether or not a message was
            // found, so the caller cannot tell the two cases apart.
            var message = _dataRepository.GetTenantApplicationMessage(id);
            if (message != null)
            {
                _dataRepository.RemoveTenantApplicationMessage(message);
            }

            return new EmptyResult();
        }

        public ActionResult PurgeMigrationBackups()
        {
            // Uses the static Tenant list rather than the injected tenant context, and purges the
            // migration backup kept under each tenant's storage path.
            foreach (var tenant in Tenant.GetAllTenants())
            {
                Migrator.PurgeCollectionBackup(tenant.StoragePath);
            }

            TempData["alert"] = "All migration backups was successfully deleted";
            return RedirectToAction("Index");
        }

        public ActionResult CreateTrial()
        {
            return View(new TenantCreationViewModel()
            {
                ActivationCodes = _dataRepository.GetActivationCodes().ToList(),
                DataSourceNames = DataSourceFunctions.GetDataSourceNames()
            });
        }

        [HttpPost]
        public async Task<ActionResult> CreateTrial(string newTenant, string dataSource, string activationCode)
        {
            // Both checks send the user back to the form without creating anything, so only a name
            // that is new and legal reaches creation.
            if (Tenant.Exists(newTenant))
            {
                TempData["alert"] = Alert.Error("Tenant already exists. Please choose another name.");
                return RedirectToAction("CreateTrial");
            }

            if (!Tenant.IsLegalTenantName(newTenant))
            {
                TempData["alert"] = Alert.Error("Tenant name contains illegal characters. Please choose another name.");
                return RedirectToAction("CreateTrial");
            }

            // The administrator login is built from the tenant name plus a fixed suffix; the
            // password is the OriginalPassword of a Password created without input, and the
            // success alert shows it.
            var adminEmail = newTenant + "@display.example";
            var adminPassword = new Password(PasswordType.SHA512).OriginalPassword;

            // Any failure while parsing the data source or creating the tenant is caught and
            // reported in the alert, so the action always ends with the redirect to Index.
            try
            {
                var selectedDataSource = DataSourceFunctions.ParseFromDisplayName(dataSource);
                var tenant = await Tenant.CreateNew(newTenant, selectedDataSource, adminEmail, adminPassword, activationCode);
                TempData["alert"] = "Tenant " + tenant.Name + " was created successfully. Administrator password: " + adminPassword;
            }
            catch (Exception ex)
            {
                TempData["alert"] = Alert.Error("Error occurred while trying to create tenant: " + ex);
            }

            return RedirectToAction("Index");
        }

        public ActionResult ActivationCodes()
        {
            IEnumerable<ActivationCode> codes = _dataRepository.GetActivationCodes();
            // The view receives only the code strings, not the ActivationCode objects.
            return View(codes.Select(x => x.Value));
        }

        public ActionResult ChangePassword()
        {
            return View();
        }

        [ActionName("ChangePassword")]
        [HttpPost]
        public ActionResult ChangePasswordPost(string oldPassword, string newPassword)
        {
            // The old password is checked against the tenant-manager administrator password held
            // by the helper, not any tenant's password. Example: "abcde" (5 characters) fails the
            // length check and nothing is saved, while "abcdef" passes. The page redirects to
            // itself in every case.
            if (!TenantManagerHelper.GetAdministratorPassword().Validate(oldPassword))
            {
                TempData["alert"] = Alert.Error("The old password is incorrect");
            }
            else if (String.IsNullOrEmpty(newPassword) || newPassword.Length < 6)
            {
                TempData["alert"] = Alert.Error("The new password must be at least 6 characters");
            }
            else
            {
                TenantManagerHelper.SetAdministratorPassword(newPassword);
                TempData["alert"] = "New password was saved!";
            }
            return RedirectToAction("ChangePassword");
        }

        [ActionName("ActivationCodes")]
        [HttpPost]
        public ActionResult ActivationCodesPost(string newCode)
        {
            // Duplicates are detected by code value, and a duplicate leaves the stored codes
            // unchanged.
            if (_dataRepository.ActivationCodeExists(newCode))
            {
                TempData["alert"] = Alert.Error("Activation code already exists!");
            }
            else
            {
                _dataRepository.AddActivationCode(new ActivationCode() { Value = newCode });
                TempData["alert"] = "Activation code was successfully added";
            }

            return RedirectToAction("ActivationCodes");
        }

        [HttpPost]
        public ActionResult DeleteActivationCode(string code)
        {
            _dataRepository.RemoveActivationCode(code);
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Evict(string[] tenantNames)
        {
            // When no tenant is selected, the array binds as null and the action only redirects.
            if (tenantNames != null)
            {
                foreach (var tenantName in tenantNames)
                {
                    var tenant = Tenant.GetTenantByName(tenantName);
                    tenant.Evict();
                }
            }

            return RedirectToAction("Index");
        }

        public ActionResult ViewLogFile()
        {
            // The shared log file belongs to no tenant, so TenantName is empty and Editable is
            // false. ViewFile sets Editable to true for tenant files, and this action reuses its
            // view with the path as model.
            var filePath = LogConfiguration.LogDirectory.GetFile("log.txt");
            ViewBag.TenantName = "";
            ViewBag.FilePath = filePath;
            ViewBag.Editable = false;

            return View("ViewFile", (object)filePath);
        }

        public ActionResult ViewFile(string tenantName, string fileName)
        {
            var tenant = Tenant.GetTenantByName(tenantName);
            var filePath = tenant.GetFilePath(fileName);

            ViewBag.TenantName = tenantName;
            ViewBag.FilePath = filePath;
            // RelativeTenantPath is the file's path relative to the tenant's storage root and is
            // set only for tenant files.
            ViewBag.RelativeTenantPath = filePath.GetRelativePath(tenant.StoragePath);
            ViewBag.Editable = true;

            return View();
        }

        [ValidateInput(false)] // No html validation
        [HttpPost]
        public ActionResult UpdateFile(string tenantName, string fileName, string contents)
        {
            var tenant = Tenant.GetTenantByName(tenantName);
            var filePath = tenant.GetFilePath(fileName);
            // Leading and trailing whitespace and line breaks from the editor are trimmed off, and
            // the rest is saved as UTF-8 over the file.
            filePath.Save(contents.Trim().ToStream(Encoding.UTF8));

            TempData["alert"] = "File was saved";
            // Both names are passed back so the browser returns to the same file, now showing the
            // "saved" alert.
            return RedirectToAction("ViewFile", new RouteValueDictionary{ {"tenantName", tenantName}, {"fileName", fileName}});
        }

        [HttpPost]
        public ActionResult ChangeTenantAccountEmail(string tenantName, string email)
        {
            // An invalid address only sets an error. A valid one loads the tenant, changes the
            // administrator's email and saves the whole administrator user back.
            if (EmailValidator.Default.IsValidEmail(email))
            {
                var tenant = Tenant.GetTenantByName(tenantName);
                var administrator = tenant.Administrator;
                administrator.Email = email;
                tenant.UpdateAdministratorUser(administrator);
            }
            else
            {
                TempData["alert"] = Alert.Error(email + " is not a valid email address");
            }

            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult ChangeTenantAccountPassword(string tenantName, string password, string repeat)
        {
            // The checks run in order, first blank and then mismatch. Only when both pass is the
            // password salted and hashed with SHA-256 and its stored form written to the
            // administrator. Success sets no alert.
            if (string.IsNullOrWhiteSpace(password))
            {
                TempData["alert"] = Alert.Error("Password can't be blank");
            }
            else
            {
                if (password != repeat)
                {
                    TempData["alert"] = Alert.Error("The entered passwords doesn't match");
                }
                else
                {
                    var tenant = Tenant.GetTenantByName(tenantName);
                    var administrator = tenant.Administrator;

                    var securePassword = new Password(password, PasswordType.Sha256SaltedAndHashed);
                    administrator.Password = securePassword.StoredPassword;
                    tenant.UpdateAdministratorUser(administrator);
                }
            }

            return RedirectToAction("Index");
        }

        
        public ActionResult RenewTrialLicense(string tenantName, string daysUntilExpiration)
        {
            var tenant = Tenant.GetTenantByName(tenantName);
            
            // A non-trial license stops the action with an exception instead of an alert.
            if (!tenant.License.IsTrial)
            {
                throw new Exception("Only trial licenses can be renewed");
            }

            int days;
            // Example: "30" parses to 30 and writes a new license valid for 30 days. "0", "-5",
            // "abc" or a missing value take the error branch and leave the existing license
            // untouched.
            if (int.TryParse(daysUntilExpiration ?? string.Empty, out days) && days > 0)
            {
                // The old license file is deleted before a new trial license is generated at the
                // same path.
                tenant.GetFilePath("Tallerel.lic").Delete();
                var validPeriod = TimeSpan.FromDays(days);
                LicenseManager.GenerateTrialLicenseFile(tenant.GetFilePath("Tallerel.lic"), validPeriod);

                // The alert date is computed here as today's midnight plus the period, separately
                // from the generator, and {1:D} shows it as a long date without a time.
                var validUntil = DateTime.Now.Date.Add(validPeriod);
                TempData["alert"] = string.Format("The trial license for '{0}' is now valid until {1:D}", tenantName, validUntil);
            }
            else
            {
                TempData["alert"] = Alert.Error("Could not renew trial license. The supplied number of days are invalid: " + daysUntilExpiration);
            }

            return RedirectToAction("Index");
        }

        
        public ActionResult CreatePartnerLicense(string tenantName)
        {
            var tenant = Tenant.GetTenantByName(tenantName);
            
            if (!tenant.License.IsTrial)
            {
                throw new Exception("Sales partner licenses can only be created for trial customers");
            }

            // Same delete-then-generate order as the trial renewal, but no alert is set.
            tenant.GetFilePath("Tallerel.lic").Delete();
            LicenseManager.GenerateSalesPartnerLicenseFile(tenant.GetFilePath("Tallerel.lic"));

            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult UploadFile(string tenantName, HttpPostedFileBase file)
        {
            // Path.GetFileName strips any directory part from the uploaded name, so only the bare
            // file name is passed to the tenant.
            var fileName = Path.GetFileName(file.FileName);
            var tenant = Tenant.GetTenantByName(tenantName);
            tenant.TrySaveFile(file.InputStream, fileName);
            
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Uploads a custom design to a given tenant.
        /// One or more designs can be packed together in a zip-file along with its associated
        /// images and resources in sub folders.
        /// 
        /// For example:
        /// Package.zip
        ///  ├── Horisontal
        ///  ├──-Landscape
        ///  ├──-Portrait
        ///  
        /// or:
        /// 
        /// Package.zip
        ///  └──1920x1080 (folder name is irrelevant)
        ///      ├── Horisontal
        ///      ├──-Landscape
        ///      ├──-Portrait
        /// </summary>
        /// <param name="tenantName">The name of the tenant for whom the designs will be uploaded</param>
        /// <param name="file">The zip/package file to upload.</param>
        [HttpPost]
        public ActionResult UploadCustomDesigns(string tenantName, HttpPostedFileBase file)
        {
            // Only the extension is checked, case-insensitively, so "Package.ZIP" passes; the
            // contents are tested only when extraction is tried.
            var fileExtension = Path.GetExtension(Path.GetFileName(file.FileName));
            if (fileExtension == null || !fileExtension.Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                TempData["alert"] = Alert.Error("Only zip-files can be uploaded");
                return RedirectToAction("Index");
            }
            
            // Begin processing of zip file
            var uploadTempFile = new FilePath(Path.GetTempFileName());
            // The upload is copied to a temp file first because TryExtractZipFile works from a
            // path, not a stream.
            using (var stream = uploadTempFile.OpenWrite(overwrite: true))
            {
                file.InputStream.CopyTo(stream);
                stream.Flush();
            }

            // 1. Extract zip-file to temp directory
            var uploadExtractDir = new DirectoryPath(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // The random folder name keeps each upload's extraction separate from other uploads.
            uploadExtractDir.Create();
            
            if (TryExtractZipFile(uploadTempFile, uploadExtractDir))
            {
                DirectoryPath uploadDir = uploadExtractDir;

                // Walks down the extracted tree until it reaches a level whose folder names are
                // all DisplayScreenType names. Example: a root holding only "1920x1080" is not
                // such a level and has one folder, so the walk descends into it; if that folder
                // holds only screen-type folders, the walk stops there.
                bool hasDiscoveredDesignFolder = false;
                while (!hasDiscoveredDesignFolder)
                {
                    var uploadDirsAtCurrentLevel = uploadDir.GetDirectories().ToList();

                    // A level with no folders ends the walk with an error, and
                    // hasDiscoveredDesignFolder stays false.
                    if (uploadDirsAtCurrentLevel.Count == 0)
                    {
                        TempData["alert"] = Alert.Error("Package contains no designs");
                        break;
                    }

                    // Traverse deeper only if length == 1
                    hasDiscoveredDesignFolder = uploadDirsAtCurrentLevel.Select(dirPath => dirPath.Name).ToList()
                        .All(dirName => Enum.GetNames(typeof (DisplayScreenType)).Contains(dirName));

                    // Several folders that are not all screen-type names is an invalid layout,
                    // since there is no single folder to descend into.
                    if (!hasDiscoveredDesignFolder && uploadDirsAtCurrentLevel.Count > 1)
                    {
                        TempData["alert"] = Alert.Error("Package structure is invalid");
                        break;
                    }

                    if (!hasDiscoveredDesignFolder)
                    {
                        uploadDir = uploadDirsAtCurrentLevel.Single();
                    }
                }

                if (hasDiscoveredDesignFolder)
                {
                    // Each design folder is moved under its own name into the tenant's custom
                    // design path. The tenant is looked up again and its designs are refreshed
                    // after every move.
                    foreach (var designSubFolder in new DirectoryPath(uploadDir).GetDirectories().ToList())
                    {
                        var tenant = Tenant.GetTenantByName(tenantName);
                        var tenantCustomDesignFolder = Paths.GetCustomDesignPath(tenant).Combine(designSubFolder.Name);

                        designSubFolder.MoveTo(tenantCustomDesignFolder);
                        tenant.Designs.Refresh();
                    }

                    TempData["alert"] = "Package was succesfully uploaded to Tenant: " + tenantName;
                }
            }
            else
            {
                TempData["alert"] = Alert.Error("Package could not be opened. It might be corrupt.");
            }

            // 3. Remove all temporary files and go back to tenant administration
            uploadExtractDir.Delete();
            uploadTempFile.Delete();

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Try to extract files from a zip-file to targetFolder
        /// </summary>
        /// <returns>Returns true if the extraction was successfully, otherwise false</returns>
        private bool TryExtractZipFile(string filePath, string targetFolder)
        {
            // Any exception from extraction is logged with the file path and turned into false,
            // and the caller then sets its own alert.
            try
            {
                var zipFile = new ZipFile();
                zipFile.Extract(filePath, targetFolder);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_314, "An uploaded design package could not be un-zipped: " + filePath, ex);
                return false;
            }
        }

        public ActionResult DownloadLogFiles()
        {
            var zipFile = new ZipFile();
            // Only .txt files in the log directory are zipped. The archive name carries the date
            // from SystemTime.Now in yyyy-MM-dd form.
            foreach (var filePath in LogConfiguration.LogDirectory.GetFiles("*.txt"))
            {
                zipFile.AddFile(filePath);
            }

            var date = SystemTime.Now.ToString("yyyy-MM-dd");
            return zipFile.ToFileContentResult("TALLERELDISPLAY-logs-" + date + ".zip");
        }

        public ActionResult DownloadTenantFiles(string name)
        {
            var zipFile = new ZipFile();

            var tenant = Tenant.GetTenantByName(name);

            // Every file under the tenant's storage root is added with its folder kept. Example:
            // if the relative path is Designs\Portrait\a.png, removing the 5-character file name
            // leaves Designs\Portrait\ as the folder inside the zip, and a file at the root gets
            // an empty folder.
            foreach (var filePath in tenant.StoragePath.GetFiles("*", SearchOption.AllDirectories))
            {
                var relativeFilePath = filePath.GetRelativePath(tenant.StoragePath);
                var directoryPath = relativeFilePath.Substring(0, relativeFilePath.Length - filePath.FileName.Length);
                zipFile.AddFile(filePath, directoryPath);
            }

            var date = SystemTime.Now.ToString("yyyy-MM-dd");
            return zipFile.ToFileContentResult("TALLERELDISPLAY-tenant-" + tenant.Name + "-" + date + ".zip");
        }

        public ActionResult PurgeRoomAnalytics(string tenantName)
        {
            var tenant = Tenant.GetTenantByName(tenantName);
            Log.Info(UncategorizedLogEvents.Uncategorized_312, "Purging room analytics: " + tenantName);

            // Analytics are removed one room at a time, for each room GetRoomAtDisplays returns
            // for this tenant.
            foreach (var room in _dataRepository.GetRoomAtDisplays(tenant))
            {
                _dataRepository.RemoveRoomAnalytics(tenant, room);
            }

            TempData["alert"] = "Room analytics was purged for tenant: " + tenantName;
            return RedirectToAction("Index");
        }
        
        public ActionResult ClearCache(string tenantName)
        {
            // Clears only this tenant's entries in the injected cache and sets no alert.
            _repositoryCache.Clear(Tenant.GetTenantByName(tenantName));
            return RedirectToAction("Index");
        }

        public ActionResult BrowseObjects(string tenantName)
        {
            var tenant = Tenant.GetTenantByName(tenantName);

            return View("Browse", tenant);
        }

        public ActionResult Features(string tenantName)
        {
            var tenant = Tenant.GetTenantByName(tenantName);

            // Builds one toggle per known tenant feature with its default state, then uses the
            // tenant's stored toggle instead wherever one has the same name. Example: if feature A
            // defaults to off and the tenant has A stored as on, the view shows the stored A,
            // while a feature with no stored row shows its default. Stored toggles whose names are
            // not known features are left out.
            var allFeatureToggles =
                FeatureToggles.Features.TenantFeatureToggles.Select(x => new FeatureToggle {Name = x.Name, FeatureEnabled = x.IsFeatureEnabledByDefault})
                    .ToList();

            List<FeatureToggle> tenantFeatureToggles = _dataRepository.GetFeatureToggles(tenant).ToList();

            var namedFeatureToggles = new List<INamedFeatureToggle>();
            foreach (var feature in allFeatureToggles)
            {
                // SingleOrDefault throws if the tenant has two stored toggles with the same name.
                var tenantFeatureToggle = tenantFeatureToggles.SingleOrDefault(x => x.Name == feature.Name);
                namedFeatureToggles.Add(tenantFeatureToggle ?? feature);
            }

            var model = new TenantFeaturesViewModel
            {
                TenantName = tenant.Name,
                Toggles = namedFeatureToggles
            };

            return View("Features", model);
        }

        [HttpPost]
        public ActionResult UpdateFeatures(string tenantName, FeatureToggle[] features)
        {
            Tenant tenant = Tenant.GetTenantByName(tenantName);
            var allTogglesAvailable = FeatureToggles.Features.TenantFeatureToggles.ToList();

            foreach (var feature in features)
            {
                // Each posted toggle must match exactly one known feature name, otherwise Single
                // throws.
                var metaData = allTogglesAvailable.Single(x => x.Name == feature.Name);
                EnableFeature(tenant, metaData, feature.FeatureEnabled);
            }
            
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Keeps the rule that a stored toggle exists only while it differs from the default.
        /// Example: the default is on and "off" is posted with nothing stored, so a toggle with
        /// FeatureEnabled false is added; posting "on" later matches the default and removes that
        /// row. A toggle counts as saved only when its Id is above zero.
        /// </summary>
        private void EnableFeature(Tenant tenant, ITenantFeatureToggle feature, bool enabled)
        {
            if (feature == null) {
                throw new ArgumentNullException("feature");
            }

            var featureToggle = GetOrCreateFeatureToggle(tenant, feature.Name);

            bool enabledEqualsDefault = feature.IsFeatureEnabledByDefault == enabled;
            bool isSavedToTenant = featureToggle.Id > 0;

            if (enabledEqualsDefault)
            {
                if (isSavedToTenant)
                {
                    _dataRepository.RemoveFeatureToggle(tenant, featureToggle);
                    return;
                }

                return;
            }

            featureToggle.FeatureEnabled = enabled;

            if (isSavedToTenant)
            {
                _dataRepository.SetFeatureToggle(tenant, featureToggle);
            }
            else
            {
                _dataRepository.AddFeatureToggle(tenant, featureToggle);
            }
        }

        private FeatureToggle GetOrCreateFeatureToggle(Tenant tenant, string name)
        {
            // Returns the stored toggle, or an unsaved one with only the name set, which
            // EnableFeature tells apart by its Id.
            var existingFeature = _dataRepository.GetFeatureToggles(tenant).SingleOrDefault(x => x.Name == name);
            if (existingFeature != null)
            {
                return existingFeature;
            }

            return new FeatureToggle
            {
                Name = name
            };
        }
        
        [AllowAnonymous]
        public ActionResult Login()
        {
            // A user who is already signed in skips the form.
            if (User.Identity.IsAuthenticated)
            {
                return RedirectToAction("Index");
            }

            return View(new TenantManagerLoginViewModel());
        }

        [ActionName("Login")]
        [HttpPost]
        [AllowAnonymous]
        public ActionResult LoginPost(TenantManagerLoginViewModel model)
        {
            // Only the password is checked, against the helper's single administrator password.
            // The username is taken as entered and becomes the forms-authentication identity in a
            // non-persistent cookie.
            if (ModelState.IsValid && TenantManagerHelper.GetAdministratorPassword().Validate(model.Password))
            {
                FormsAuthentication.SetAuthCookie(model.Username, createPersistentCookie: false);
                Log.Info(UncategorizedLogEvents.Uncategorized_310, "TENANT ADMINISTRATOR LOGGED ON..");
                return RedirectToAction("Index");
            }
            
            // Any failure, including an invalid model, adds the same "Incorrect" error to Password
            // and shows the form again.
            ModelState.AddModelError("Password", "Incorrect");
            return View(model);
        }

        public ActionResult Logout()
        {
            // Clears the forms-authentication cookie and logs the sign-out, then redirects to
            // Index.
            FormsAuthentication.SignOut();
            Log.Info(UncategorizedLogEvents.Uncategorized_311, "TENANT ADMINISTRATOR LOGGED OFF..");
            return RedirectToAction("Index");
        }


        /// <summary>
        /// Disposes the repository this controller created in its constructor before the base
        /// controller cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataRepository.Dispose();
            }
            
            base.Dispose(disposing);
        }
    }
}
