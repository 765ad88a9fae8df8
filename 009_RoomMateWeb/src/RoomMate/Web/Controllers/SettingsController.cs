/*
 * Serves the tenant settings pages: security options for the display solution, configuration of
 * the tenant's booking data source, uploaded key material, and log downloads. Reads and writes go
 * through the injected repository or the tenant object. The update actions follow
 * post-redirect-get: each posted model, carrying either its errors or a success message, is placed
 * in TempData["Model"] and then the browser is redirected to Security or Service. Those GET
 * actions render the waiting model in preference to reloading stored values. The Test actions
 * return JSON instead, so the page can check a configuration through a live service call without
 * saving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using ExchangeWebServicesAbstractions.Helpers;
using Tallerel;
using Tallerel.Cryptography;
using Tallerel.IO;
using Tallerel.Logging;
using LogEvents = Tallerel.Logging.LogEvents;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Data;
using RoomMate.Web.DataSources.Cobot;
using RoomMate.Web.DataSources.GoogleApps;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using CalteRo.Ews;
using SyreTor.ActionFilters;
using SyreTor.ActionResults;
using SyreTor.Commons;
using SyreTor.Helpers;
using SyreTor.Localization;
using ErrorType = RoomMate.Web.Domain.ServiceErrorType;
using ServiceResponseError = RoomMate.Web.Domain.WellKnownEwsErrorMessage;

namespace RoomMate.Web.Controllers
{
    [RequireLogin]
    public class SettingsController : Controller
    {
        /// <summary>
        /// Tenant whose settings every action reads and writes; both fields come from the
        /// constructor and are never reassigned.
        /// </summary>
        private readonly Tenant _tenant;
        private readonly IDataRepository _dataRepository;

        public SettingsController(Tenant tenant, IDataRepository dataRepository)
        {
            this._tenant = tenant;
            this._dataRepository = dataRepository;
        }

        /// <summary>
        /// Security
        /// </summary>
        [TreeMenuSelector(TreeMenuId.Security)]
        [AjaxPartial(MasterPage = "_Empty")]
        public ActionResult Security()
        {
            // A model left in TempData by UpdateSecurityToken is shown as is, with its success
            // message; TempData keeps it only across that one redirect.
            if (TempData["Model"] != null)
            {
                return View(TempData["Model"]);
            }

            // Without a waiting model, the three settings are read fresh from the repository, so a
            // plain visit always shows the stored state.
            var model = new SecurityViewModel
            {
                SecurityToken = this._dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionSecurityToken),
                PinCode = this._dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionPinCode),
                HiddenPublicDisplayOverview = this._dataRepository.GetRawConfigurationValue<bool>(_tenant, x => x.HiddenPublicDisplayOverview)
            };

            return View(model);
        }

        [TreeMenuSelector(TreeMenuId.Service)]
        [AjaxPartial(MasterPage = "_Empty")]
        public ActionResult Service()
        {
            // Null unless an update or upload action just redirected here; the ?? in each case
            // below falls back to a model built from the stored configuration.
            var viewModel = TempData["Model"];

            var source = this._tenant.GetDataSource();
            // The data source's DisplayName picks both the view and the mapper. Each cast assumes
            // GetConfiguration returns the configuration type that matches that name. Any name
            // outside these five throws instead of rendering.
            switch (source.DisplayName)
            {
                case "Booking":
                    return View("BookingService", viewModel ?? ToBookingConfigurationViewModel(source, (DataSources.Booking.BookingConfiguration)source.GetConfiguration(_tenant)));
                case "Exchange":
                    return View("ExchangeService", viewModel ?? ToExchangeConfigurationViewModel(source, (DataSources.Exchange.ExchangeConfiguration)source.GetConfiguration(_tenant)));
                case "GoogleApps":
                    return View("GoogleAppsService", viewModel ?? ToGoogleAppsConfigurationViewModel(source, (GoogleAppsConfiguration)source.GetConfiguration(_tenant)));
                case "Cobot":
                    return View("CobotService", viewModel ?? ToCobotConfigurationViewModel(source, (CobotConfiguration)source.GetConfiguration(_tenant)));
                case "Xml":
                    // The Xml source has no mapper; its view gets an empty model.
                    return View("XmlService", viewModel ?? new XmlConfigurationViewModel());
                default:
                    throw new InvalidOperationException("Data source is not supported: " + source.DisplayName);
            }

        }

        private static BookingConfigurationViewModel ToBookingConfigurationViewModel(IDataSource source, DataSources.Booking.BookingConfiguration configuration)
        {
            return new BookingConfigurationViewModel()
            {
                ProductName = source.ProductName,
                ServiceAccountLogin = configuration.ServiceAccountLogin,
                ServiceAccountPassword = configuration.ServiceAccountPassword,
                Domain = configuration.Domain,
                ServiceUrl = configuration.ServiceUrl
            };
        }

        private static ExchangeConfigurationViewModel ToExchangeConfigurationViewModel(IDataSource source, DataSources.Exchange.ExchangeConfiguration configuration)
        {
            return new ExchangeConfigurationViewModel()
            {
                ProductName = source.ProductName,
                EwsUserName = configuration.EwsUserName,
                EwsPassword = configuration.EwsPassword,
                EwsDomain = configuration.EwsDomain,
                EwsUrl = configuration.EwsUrl,
                EwsUseImpersonation = configuration.EwsUseImpersonation,
                IsOffice365 = string.Equals(configuration.EwsUrl ?? string.Empty, EwsUrlHelper.ExchangeOnlineEwsUrl.AbsoluteUri, StringComparison.InvariantCultureIgnoreCase),
                UseOAuth = configuration.UseOAuth,
                ClientId = configuration.EwsOAuthClientId,
                TenantId = configuration.EwsOAuthTenantId,
            };
        }

        private static GoogleAppsConfigurationViewModel ToGoogleAppsConfigurationViewModel(IDataSource source, GoogleAppsConfiguration configuration)
        {
            return new GoogleAppsConfigurationViewModel
            {
                ProductName = source.ProductName,
                PrincipalEmailAddress = configuration.PrincipalEmailAddress,
                ServiceAccountEmailAddress = configuration.ServiceAccountEmailAddress,
                PrivateKeyFileName = configuration.PrivateKeyFileName,
            };
        }

        /// <summary>
        /// An instance method, unlike the other mappers, because it needs _tenant to build the
        /// authorization URL.
        /// </summary>
        private CobotConfigurationViewModel ToCobotConfigurationViewModel(IDataSource source, CobotConfiguration configuration)
        {
            return new CobotConfigurationViewModel()
            {
                ProductName = source.ProductName,
                AuthorizationUrl = _tenant.IsDemoTenant ? null : CobotDataSource.CreateAuthorizationUrl(_tenant),
                CobotAccountInfo = !string.IsNullOrEmpty(configuration.PrincipalEmailAddress) && !string.IsNullOrEmpty(configuration.PrincipalId)
                    ? configuration.PrincipalEmailAddress + " (ID: " + configuration.PrincipalId + ")"
                    : string.Empty,
                HasApiAccessBeenAuthorized = !string.IsNullOrEmpty(configuration.AccessToken)
            };
        }

        /// <summary>
        /// Returns an error message or null. It reads the tenant's stored DataSourceConfiguration,
        /// not the configuration being tested. Only an Exchange configuration whose EwsVersion has
        /// no value produces a message; every other case gives null.
        /// </summary>
        private string ValidateSavedConfiguration()
        {
            if (_tenant.DataSourceConfiguration is DataSources.Exchange.ExchangeConfiguration exConfig)
            {
                if (!exConfig.EwsVersion.HasValue)
                {
                    return "Unknown error occurred while attempting to contact " + this._tenant.GetDataSource().ProductName +
                           " Web Services: Exchange Web Service version could not be determined";
                }
            }

            return null;
        }

        [HttpPost]

        public async System.Threading.Tasks.Task<ActionResult> TestBookingServiceConfiguration(BookingConfigurationViewModel model)
        {
            // The four Test actions differ only in the view model they bind; each maps it to a
            // domain configuration with MapToDomain and shares TestServiceConfiguration.
            return await TestServiceConfiguration(model.MapToDomain(this._tenant));
        }

        [HttpPost]
        public async System.Threading.Tasks.Task<ActionResult> TestExchangeServiceConfiguration(ExchangeConfigurationViewModel model)
        {
            return await TestServiceConfiguration(model.MapToDomain(this._tenant));
        }

        [HttpPost]
        public async System.Threading.Tasks.Task<ActionResult> TestGoogleAppsServiceConfiguration(GoogleAppsConfigurationViewModel model)
        {
            return await TestServiceConfiguration(model.MapToDomain(this._tenant));
        }

        [HttpPost]
        public async System.Threading.Tasks.Task<ActionResult> TestCobotServiceConfiguration(CobotConfigurationViewModel model)
        {
            return await TestServiceConfiguration(model.MapToDomain(this._tenant));
        }

        private async System.Threading.Tasks.Task<ActionResult> TestServiceConfiguration(DataSourceConfiguration configuration)
        {
            // Only the first validation error is reported. When there is one, no service call is
            // made.
            var errorMessage = configuration.GetValidationErrors().FirstOrDefault();
            if (errorMessage == null)
            {
                try
                {
                    // An unscoped service is built from the unsaved configuration, and a name
                    // resolution forces a real round trip, so bad credentials or URLs surface here
                    // as exceptions.
                    await configuration.CreateService(ServiceScope.Unscoped).ResolveName("foo@foo.org");
                    errorMessage = ValidateSavedConfiguration();
                }
                catch (Exception exc)
                {
                    // The exception is interpreted against the data source stored for the tenant,
                    // parsed from its raw configuration value, not against the type of the
                    // configuration being tested.
                    var currentDataSource = DataSourceFunctions.ParseFromDisplayName(_dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DataSource));
                    var interpretation = new ServiceErrorInterpretation(exc, currentDataSource);
                    // These two interpreted errors do not fail the test directly; the result rests
                    // on the version check of the saved configuration instead.
                    if (interpretation.ServiceResponseError == ServiceResponseError.EwsVersionUnknown
                        || interpretation.ServiceResponseError == ServiceResponseError.ExchangeServerNameNotFound)
                    {
                        errorMessage = ValidateSavedConfiguration();
                    }
                    else
                    {
                        errorMessage = interpretation.FriendlyErrorMessage;

                        // Only errors the interpretation cannot classify are logged, together with
                        // the full exception.
                        if (interpretation.ErrorType == ErrorType.Unknown)
                        {
                            Log.Error(UncategorizedLogEvents.Uncategorized_309, this._tenant.GetDataSource().ProductName + " Web Services error: ", exc);
                        }
                    }
                }
            }

            // The message is HTML-encoded before it goes into JSON. A null message comes out of
            // the encoder as null, so the client receives an empty object, which signals success.
            return new JsonNetResult { Data = ToJsonErrorObject(HttpUtility.HtmlEncode(errorMessage)) };
        }

        [HttpPost]
        [ClearRoomStatusCache]
        public ActionResult UpdateBookingServiceConfiguration(BookingConfigurationViewModel model)
        {
            // Only model-binding validation is checked here; the Exchange update also applies the
            // model's own Validate rules.
            if(!ModelState.IsValid)
            {
                model.AddError(Localizer.Localize(Messages.InvalidFormPleaseCheckInput));
                TempData["Model"] = model;
                return RedirectToAction("Service");
            }

            // Saved only after validation passes. The same model then goes back through TempData
            // with a success message and a link to the rooms page.
            var configuration = model.MapToDomain(_tenant);
            _tenant.UpdateDataSourceConfiguration(configuration);

            model.AddSuccess(Localizer.Localize(Messages.ChangesAppliedSuccessfully));
            model.Links = GetLinks();
            TempData["Model"] = model;

            return RedirectToAction("Service");
        }

        [HttpPost]
        [ClearRoomStatusCache]
        public ActionResult UpdateExchangeServiceConfiguration(ExchangeConfigurationViewModel model)
        {
            // Adds the model's own rule checks to ModelState before IsValid is read, so those
            // rules can also reject the form.
            model.Validate(this.ModelState);

            if (!ModelState.IsValid)
            {
                model.AddError(Localizer.Localize(Messages.InvalidFormPleaseCheckInput));

                TempData["Model"] = model;
                return RedirectToAction("Service");
            }

            // Same save, message and redirect steps as the other update actions.
            var configuration = model.MapToDomain(_tenant);
            _tenant.UpdateDataSourceConfiguration(configuration);

            model.AddSuccess(Localizer.Localize(Messages.ChangesAppliedSuccessfully));
            model.Links = GetLinks();
            TempData["Model"] = model;

            return RedirectToAction("Service");
        }

        [HttpPost]
        [ClearRoomStatusCache]
        public ActionResult UpdateGoogleAppsServiceConfiguration(GoogleAppsConfigurationViewModel model)
        {
            if(!ModelState.IsValid)
            {
                model.AddError(Localizer.Localize(Messages.InvalidFormPleaseCheckInput));
                TempData["Model"] = model;
                return RedirectToAction("Service");
            }

            // The uploaded key file itself is handled separately in UploadGoogleAppsPrivateKey;
            // here the bound form values are mapped and saved.
            var configuration = model.MapToDomain(_tenant);
            _tenant.UpdateDataSourceConfiguration(configuration);
            
            model.AddSuccess(Localizer.Localize(Messages.ChangesAppliedSuccessfully));
            model.Links = GetLinks();
            TempData["Model"] = model;

            return RedirectToAction("Service");
        }

        [HttpPost]
        [ClearRoomStatusCache]
        public ActionResult UpdateCobotServiceConfiguration(CobotConfigurationViewModel model)
        {
            if (!ModelState.IsValid)
            {
                model.AddError(Localizer.Localize(Messages.InvalidFormPleaseCheckInput));
                TempData["Model"] = model;
                return RedirectToAction("Service");
            }

            var configuration = model.MapToDomain(_tenant);
            _tenant.UpdateDataSourceConfiguration(configuration);

            model.AddSuccess(Localizer.Localize(Messages.ChangesAppliedSuccessfully));
            model.Links = GetLinks();
            TempData["Model"] = model;

            return RedirectToAction("Service");
        }

        /// <summary>
        /// Plain GET with no HttpPost attribute; each call replaces the stored certificate and its
        /// password.
        /// </summary>
        public ActionResult CreateCertificate()
        {
            var dataSourceName = _dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DataSource);
            var dataSource = DataSourceFunctions.ParseFromDisplayName(dataSourceName);
            // Only an Exchange data source, read from the raw stored value, may create a
            // certificate; any other gets 404.
            if (dataSource.DisplayName != "Exchange") return HttpNotFound();

            // Membership.GeneratePassword(20, 6) gives 20 characters with at least 6
            // non-alphanumeric ones.
            var password = Membership.GeneratePassword(20, 6);
            // Valid for 50 years from now. Exportable is needed for the PFX export below to
            // include the private key, and MachineKeySet keeps the key in the machine store rather
            // than a user profile.
            var cert = CertGenerator.CreateSelfSignedCertificate("EwsTallerelCertificate, ou=Tallerel, o=Tallerel", password, DateTime.Now.AddYears(50),
                System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.MachineKeySet | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
            var certificateBytes = cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, password);

            // The password is stored encrypted and the PFX bytes are stored raw; both are needed
            // later to reopen the private key.
            this._dataRepository.SetRawConfigurationValue(_tenant, cfg => cfg.EwsOAuthCertificatePassword, TallerelEncryption.Encrypt(password));
            this._dataRepository.SetRawConfigurationValue(_tenant, cfg => cfg.EwsOAuthCertificate, certificateBytes);

            // Only the public part is sent to the browser; the private key stays in the
            // repository.
            var publicCertificate = CertGenerator.GetPublicCertificateBytes(cert, password);
            var encoding = System.Text.Encoding.UTF8;
            Response.Charset = encoding.WebName;
            Response.HeaderEncoding = encoding;
            // The attachment file name is URL-encoded only for a browser reported as "IE"; every
            // other browser gets it unencoded.
            Response.AddHeader("Content-Disposition", "attachment; filename=\"" +
                (Request.Browser?.Browser == "IE" ?
                    HttpUtility.UrlEncode(ExchangeOnlineConstants.PublicCertificateFilename, encoding) :
                    ExchangeOnlineConstants.PublicCertificateFilename) + "\"");

            Log.Info(LogEvents.ApplicationLogEvents.CreatedNewCertificate, "Created new certificate");

            return File(publicCertificate, "application/x-x509-ca-cert");
        }

        [HttpPost]
        public ActionResult UpdateSecurityToken(SecurityViewModel model)
        {
            // On success the three values are written, then read back into a fresh model so the
            // redirected page shows exactly what was stored.
            if (ModelState.IsValid)
            {
                this._dataRepository.SetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionSecurityToken, model.SecurityToken);
                this._dataRepository.SetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionPinCode, model.PinCode);
                this._dataRepository.SetRawConfigurationValue<bool>(_tenant, x => x.HiddenPublicDisplayOverview, model.HiddenPublicDisplayOverview);

                TempData["Model"] = new SecurityViewModel
                {
                    SecurityToken = this._dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionSecurityToken),
                    PinCode = this._dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionPinCode),
                    HiddenPublicDisplayOverview = this._dataRepository.GetRawConfigurationValue<bool>(_tenant, x => x.HiddenPublicDisplayOverview),
                    Message = Localizer.Localize(Messages.ChangesAppliedSuccessfully),
                    Status = Status.Success
                };
                return RedirectToAction("Security");
            }
            // On invalid input the view is rendered directly with the posted model, without a
            // redirect, so nothing is saved.
            model.AddError(Localizer.Localize(Messages.InvalidFormPleaseCheckInput));
            return View("Security", model);
        }

        [TreeMenuSelector(TreeMenuId.Service)]
        public ActionResult UploadGoogleAppsPrivateKey()
        {
            // Each early exit below redirects to Service without a message, so a missing, empty or
            // unsaved upload leaves the page unchanged.
            if (this.Request.Files == null || this.Request.Files.Count <= 0)
            {
                return RedirectToAction("Service");
            }

            // Only the file under the first form key is used; any other files in the request are
            // ignored.
            var file = this.Request.Files[this.Request.Files.Cast<string>().FirstOrDefault()];
            if (file == null || file.ContentLength <= 0)
            {
                return RedirectToAction("Service");
            }

            // GetFileName strips any client-side directory part, so the file lands directly in the
            // tenant's storage folder.
            var fileName = System.IO.Path.GetFileName(file.FileName);
            var pathToPrivateKey = _tenant.GetFilePath(fileName);
            
            var saved = this._tenant.TrySaveFile(file.InputStream, fileName);
            if (!saved)
            {
                return RedirectToAction("Service");
            }

            // Verification reads the file from its saved path, so it must come after TrySaveFile.
            var isValid = GoogleAppsFunctions.VerifyPrivateKey(pathToPrivateKey);
            // A demo tenant stores the file name even when verification fails; any other tenant
            // stores it only for a verified key.
            if (this._tenant.IsDemoTenant || isValid)
            {
                _dataRepository.SetRawConfigurationValue<string>(_tenant, x => x.PrivateKeyFileName, pathToPrivateKey.FileName);
            }
            else
            {
                // A rejected key file is deleted, and the model built here, with the error
                // attached, goes back through TempData so the Service view shows it.
                _tenant.GetFilePath(fileName).Delete();
                if (!isValid)
                {
                    var source = _tenant.GetDataSource();
                    var vm = ToGoogleAppsConfigurationViewModel(source, (GoogleAppsConfiguration)source.GetConfiguration(_tenant));
                    vm.AddError(@"The uploaded private key could not be verified.<br/>Please make sure this private key was generated through the Google API console. <br/>
Additionally, make sure the profile of ASP.NET application pool identity is loaded ('Application Pools' -> 'Advanced settings' -> 'Load Profile' must be set to true).");
                    TempData["Model"] = vm;
                }
            }

            return RedirectToAction("Service");
        }

        public ActionResult DownloadLogFiles()
        {
            // Returns 404 in multi-tenant mode, so logs are downloadable only on a single-tenant
            // install.
            if (SyreTor.Constants.IsMultiTenant)
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.NotFound);
            }

            // The archive holds the *.txt files in the storage root plus every file in its
            // ErrorLog subfolder.
            var zip = new ZipFile();
            //add all text files in the root
            foreach (var txtFile in _tenant.StoragePath.GetFiles("*.txt"))
            {
                zip.AddFile(txtFile);
            }
            //add the error log

            foreach (var errorFile in _tenant.StoragePath.Combine("ErrorLog").GetFiles())
            {
                zip.AddFile(errorFile);
            }

            // The download name carries the current date in yyyy-MM-dd form.
            var date = SystemTime.Now.ToString("yyyy-MM-dd");
            return zip.ToFileContentResult("TALLERELDISPLAY-logs-" + date + ".zip");
        }

        private static object ToJsonErrorObject(string error)
        {
            // A non-empty message becomes an object with an ErrorMessage property; null or empty
            // becomes an empty object.
            return !string.IsNullOrEmpty(error) ? new { ErrorMessage = error } : new object();
        }

        /// <summary>
        /// A single entry: the key is the link text, naming the data source's product, and the
        /// value is the URL of the Rooms Index action.
        /// </summary>
        private Dictionary<string, string> GetLinks()
        {
            return new Dictionary<string, string> {
                { "Next => Choose rooms from " + this._tenant.GetDataSource().ProductName + " to be used - click here", Url.Action("Index","Rooms")}
            };
        }
    }
}
