/*
 * Serves one tenant's display screens over MVC: a screen list page, per-screen container and
 * content views, JSON and XML data endpoints, and handlers that report or clear room defects and
 * send room commands. Most screen-facing actions first read the tenant's display security token
 * from the data repository and check the request's token with SecurityToken.Validate. They then
 * resolve the screen id through the injected Tenant and turn an unknown id into a logged 404. Show
 * and Index share state through TempData: a failed token check in Show stores a warning that Index
 * shows on the next request. Data-loading failures are logged with a service error interpretation
 * and rethrown.
 */
#region Using Directives

using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using Microsoft.JScript;
using Tallerel;
using Tallerel.Logging.LogEvents;
using Tallerel.Serialization;
using SyreTor.ActionResults;
using SyreTor.Localization;
using SyreTor.Localization.Resources;
using SyreTor.Models;
using SyreTor.Services;
using SyreTor.ViewData;
using RoomMate.Web.Data;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;

#endregion

namespace SyreTor.Controllers
{
    /// <summary>
    /// Actions read configuration and screens only through the Tenant given at construction, so one
    /// controller instance always works against that single tenant.
    /// </summary>
    public class DisplayController : Controller
    {
        private readonly Tenant _tenant;
        private readonly IDataRepository _dataRepository;

        public DisplayController(Tenant tenant, IDataRepository dataRepository)
        {
            _tenant = tenant;
            _dataRepository = dataRepository;
        }

        #region Actions

        /// <summary>
        /// Lists active screens. When the tenant hides the public overview, anonymous users are
        /// redirected to Account/LogOn before any screen is loaded. Signed-in users still see the
        /// list, with PublicDisplayOverview set to false.
        /// </summary>
        public ActionResult Index()
        {
            if (_dataRepository.GetRawConfigurationValue(_tenant, x => x.HiddenPublicDisplayOverview) && !User.Identity.IsAuthenticated)
            {
                return RedirectToAction("LogOn", "Account");
            }

            // Inactive screens are filtered out here, whereas the Screens endpoint returns every
            // screen.
            var viewModel = new DisplayScreenListViewModel(_tenant.GetScreens().Where(scr => scr.IsActive).ToList());

            // QA links are added only when the tenant's administrator is flagged as a quality
            // assurance user.
            if (_tenant.Administrator.IsQualityAssuranceUser)
            {
                viewModel.CreateQaDisplayLinks();
            }

            // Carries over the warning stored by Show after a failed token check. TempData is
            // cleared once read, so the value is copied into ViewData for this render.
            if (TempData["SecurityTokenWarning"] != null)
            {
                ViewData["SecurityTokenWarning"] = TempData["SecurityTokenWarning"];
            }

            // A token is reported as required only when the configured token is neither null nor
            // empty.
            viewModel.RequiresSecurityToken =
                !string.IsNullOrEmpty(
                    _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken));
            viewModel.PublicDisplayOverview =
                !_dataRepository.GetRawConfigurationValue(_tenant, x => x.HiddenPublicDisplayOverview);

            return View(viewModel);
        }

        /// <summary>
        /// Caching is disabled so each request renders the mobile screen as it currently is.
        /// </summary>
        [OutputCache(Location = OutputCacheLocation.None)]
        public ViewResult Mobile()
        {
            var screen = GetMobileDisplayScreen();
            return View(screen);
        }

        #endregion

        #region Ajax Handlers

        /// <summary>
        /// Marks the matching defect option on the room screen as triggered, saves the screen, then
        /// emails the defect option's address with the user's comment as the body. The token comes
        /// from the request collections rather than from a bound parameter.
        /// </summary>
        [HttpPost]
        public ActionResult ReportDefect(int defectId, int displayScreenId, string comment)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, Request["securityToken"]))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }

            if (!_tenant.ScreenExists(displayScreenId))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_295, "ReportDefect was called with an id that does not exist: "+displayScreenId);
                throw new HttpException(404, $"Screen with id[{displayScreenId}] does not exist");
            }

            var screen = _tenant.GetScreenById<RoomDisplayScreen>(displayScreenId);
            // The defect id is matched against DefectOptionId. If the screen has no such option,
            // the screen is neither changed nor saved, but the email below is still sent.
            var defect = screen.RoomDefectOptions.FirstOrDefault(d => d.DefectOptionId == defectId);

            if (defect != null)
            {
                defect.IsTriggered = true;
                _tenant.SaveScreen(screen, false);
            }

            // The name and address come from the tenant-level defect option with the same id, not
            // from the screen's copy. Example subject: "Error has been reported on Projector in
            // Room A".
            var newDefect = _tenant.GetDefectOptionById(defectId);
            var emailService = Tallerel.IoC.Resolve<IEmailService>();

            var subject = "Error has been reported on " + newDefect.Name + " in " + screen.Name;

            // The returned task is not awaited, so the empty response goes back without waiting
            // for the send to finish.
            emailService.SendEmailAsync(newDefect.Email, subject, comment, EmailPriority.Normal, new EmailLogInfo());

            return new EmptyResult();
        }

        /// <summary>
        /// Mirrors ReportDefect: clears IsTriggered on the matching option, saves, and sends an
        /// email with an empty body and a subject such as "Projector in Room A has been fixed".
        /// </summary>
        [HttpPost]
        public ActionResult ClearDefect(int defectId, int displayScreenId)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, Request["securityToken"]))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }

            if (!_tenant.ScreenExists(displayScreenId))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_296, "ClearDefect was called with an id that does not exist: " + displayScreenId);
                throw new HttpException(404, $"Screen with id[{displayScreenId}] does not exist");
            }

            var screen = _tenant.GetScreenById<RoomDisplayScreen>(displayScreenId);

            var defect = screen.RoomDefectOptions.FirstOrDefault(d => d.DefectOptionId == defectId);

            if (defect != null)
            {
                defect.IsTriggered = false;
                _tenant.SaveScreen(screen, false);
            }

            var newDefect = _tenant.GetDefectOptionById(defectId);

            var emailService = Tallerel.IoC.Resolve<IEmailService>();
            var subject = newDefect.Name + " in " + screen.Name + " has been fixed";
            emailService.SendEmailAsync(newDefect.Email, subject, "", EmailPriority.Normal, new EmailLogInfo());

            return new EmptyResult();
        }

        /// <summary>
        /// Unlike the data endpoints, a bad token here does not answer 403. The browser is
        /// redirected to the list page with a localized warning in TempData instead. The container
        /// model receives the configured token, which equals the validated one at this point.
        /// </summary>
        [OutputCache(Location = OutputCacheLocation.None)]
        public ActionResult Show(int id, string securityToken)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, securityToken))
            {
                TempData["SecurityTokenWarning"] = Localizer.Localize(Messages.SecurityTokenWarningMessageSidebar);
                
                return RedirectToAction("Index", "Display");
            }

            if (!_tenant.TryGetScreenById(id, out var screen))
            {
                throw new HttpException(404, $"Screen does not exist. Screen id: {id}");    
            }

            return View("ScreenContainer", new DisplayScreenContainer(screen.Id, requiredSecurityToken));
        }

        /// <summary>
        /// Renders the screen body together with its design. An optional "style" query value
        /// overrides the screen's own design style. Without it, screen.DesignStyle is used.
        /// </summary>
        [OutputCache(Location = OutputCacheLocation.None)]
        public ActionResult ShowContent(int id, string securityToken)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, securityToken))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }

            if (!_tenant.TryGetScreenById(id, out var screen))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_297, $"ShowContent was called with an id that does not exist: {id}");
                throw new HttpException(404, $"Screen with id[{id}] does not exist");    
            }

            // The null-conditional handles a missing QueryString collection. An empty "style"
            // value is not null, so it still goes to DesignStyle.FromId.
            var requestedDesignId = Request.QueryString?["style"];
            var requestedDesign = requestedDesignId is null ? screen.DesignStyle : DesignStyle.FromId(requestedDesignId);
            var design = _tenant.Designs.GetDisplayDesign(screen.Type, requestedDesign, Url);

            var viewData = new DisplayDesignScreen { Screen = screen, Design = design };

            return View("Layout/Screen", viewData);
        }

        /// <summary>
        /// Child action that renders a message view for a screen. The message is non-empty only
        /// when a room screen fails the interactivity authorization check, and non-room screens get
        /// an empty message. If the check throws, the error is logged and the issue flag stays
        /// false, so no warning is shown.
        /// </summary>
        [ChildActionOnly]
        public async Task<ViewResult> DisplayInteractivityAuthorizationWarning(int screenId)
        {
            var message = string.Empty;

            if (!_tenant.TryGetScreenById(screenId, out var screen))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_298, $"DisplayInteractivityAuthorizationWarning was called with an id that does not exist: {screenId}");
                throw new HttpException(404, $"Screen with id[{screenId}] does not exist");
            }
            var hasKnownAuthorizationIssue = false;

            if (screen is RoomDisplayScreen ds)
            {
                try
                {
                    // Checks the screen's room against its effective interaction features. The
                    // tuple carries both the authorization flag and the text to display.
                    var (isAuthorized, authorizationMessage) = await _tenant.VerifyInteractitivyAuthorization(ds.RoomAtDisplay, ds.EffectiveInteractionFeatures);
                    message = authorizationMessage;
                    hasKnownAuthorizationIssue = !isAuthorized;
                }
                catch (Exception exception)
                {
                    Log.Error(
                        UncategorizedLogEvents.Uncategorized_299,
                        "An error occured while detecting authorization issues. ",
                        exception);
                }

                if (hasKnownAuthorizationIssue)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_294, "Screen was opened with authorization issues. Screen id: " + screenId);
                    
                    // Records the screen id in the tenant's known authorization issues before the
                    // warning is rendered.
                    _tenant.GetAuthorizationIssues().AddKnownIssue(screenId);
                    
                    // A failed check that came with no message falls back to a generic
                    // lack-of-permission text.
                    if (string.IsNullOrEmpty(message))
                    {
                        message = Localizer.NeedsToBeLocalized(Constants.LackOfInteractivityPermission);
                    }

                }
                else
                {
                    // An authorized result discards any message the verifier returned.
                    message = string.Empty;
                }
            }

            return View("Message", new MessageModel(message));
        }

        /// <summary>
        /// Once the token and screen checks pass, always answers JSON { message }. The message
        /// holds a validation error, a licensing message, or the text returned by executing the
        /// command. The command runs only when validation produced no message and interactivity is
        /// licensed.
        /// </summary>
        [HttpPost]
        [OutputCache(Location = OutputCacheLocation.None)]
        public async Task<ActionResult> Interact(int id, RoomInteractionCommand command, string securityToken)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, securityToken))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }

            if (!_tenant.TryGetScreenById(id, out var screen))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_300, $"Interact was called with an id that does not exist: {id}");
                throw new HttpException(404, $"Screen with id[{id}] does not exist");
            }

            var commandValidationMessage = screen.ValidateCommand(command);

            // Licensing is checked after validation and replaces its message, so an unlicensed
            // screen reports the purchase message whatever the command is.
            if (screen.IsInteractivityLicensed is false)
            {
                commandValidationMessage = Localizer.Localize(Messages.FeatureRequiresPurchase);
            }

            if (string.IsNullOrEmpty(commandValidationMessage))
            {
                var interactionResponse = await screen.ExecuteCommandAsync(command);
                commandValidationMessage = interactionResponse.MessageText;
            }

            return new JsonNetResult { Data = new { message = commandValidationMessage } };
        }

        /// <summary>
        /// Takes no id or token. The single mobile screen is found by type, and its status data is
        /// returned as JSON.
        /// </summary>
        [OutputCache(Location = OutputCacheLocation.None)]
        public async Task<JsonNetResult> GetDisplayDataMobile()
        {
            var screen = GetMobileDisplayScreen();
            var displayData = await screen.GetDisplayStatusDataAsync();
            return new JsonNetResult { Data = displayData };
        }

        /// <summary>
        /// Writes client-side error reports to the log. Both values go through JScript unescape to
        /// reverse %XX escapes, e.g. "a%20b" becomes "a b". Any failure is logged and swallowed, so
        /// the client gets an empty response either way.
        /// </summary>
        public ActionResult LogAjaxJavascriptError()
        {
            try
            {
                var errorsString = this.BindFromRequest("JavascriptError");
                errorsString = GlobalObject.unescape(errorsString);
                
                var messageString = this.BindFromRequest("JavascriptException");
                messageString = GlobalObject.unescape(messageString);

                Log.Error(UncategorizedLogEvents.Uncategorized_301, "Javascript Error", new { javascriptError = errorsString, javascriptException = messageString });
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_302, ex.Message, ex);
            }

            return new EmptyResult();
        }

        #endregion

        #region JsonP Methods

        /// <summary>
        /// Returns all screens, active or not, as DTOs serialized with the WebApi JSON context.
        /// </summary>
        [HttpGet]
        [OutputCache(Location = OutputCacheLocation.None)]
        public ActionResult Screens(string securityToken)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, securityToken))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }

            var screens = _tenant.GetScreens().Select(x => new DisplayScreenDto(x));
            return new JsonNetResult(JsonNetResult.JsonContext.WebApi) { Data = screens };
        }

        /// <summary>
        /// Returns the room screen's defect options as JSON after the token and existence checks.
        /// </summary>
        [OutputCache(Location = OutputCacheLocation.None)]
        public ActionResult GetRoomDefectOptions(int id, string securityToken)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, securityToken))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }

            if (!_tenant.ScreenExists(id))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_303, $"GetRoomDefectOptions was called with an id that does not exist: {id}");
                throw new HttpException(404, $"Screen with id[{id}] does not exist");
            }

            // Any exception while loading the room screen is logged with a service error summary.
            // It is then rethrown with a bare throw, which keeps the original stack trace.
            try
            {
                var screen = _tenant.GetScreenById<RoomDisplayScreen>(id);
                return new JsonNetResult { Data = screen.RoomDefectOptions };
            }
            catch (Exception serviceInvocationException)
            {
                // The configured data source display name is parsed and passed to the
                // interpretation along with the exception.
                var dataSource = DataSourceFunctions.ParseFromDisplayName(
                    _dataRepository.GetRawConfigurationValue(_tenant, x => x.DataSource));

                var serviceErrorInterpretation = new ServiceErrorInterpretation(serviceInvocationException, dataSource);

                // Pipe-separated summary, e.g. "GetRoomDefectOptions for screen id 7 experienced
                // an error. Service error: type|response|WebException|message".
                Log.Error(
                    UncategorizedLogEvents.Uncategorized_304,
                    string.Format("GetRoomDefectOptions for screen id {0} experienced an error. Service error: {1}|{2}|{3}|{4}",
                        id,
                        serviceErrorInterpretation.ErrorType,
                        serviceErrorInterpretation.ServiceResponseError,
                        serviceInvocationException.GetType().Name,
                        serviceErrorInterpretation.ExceptionMessage));

                throw;
            }
        }

        /// <summary>
        /// Loads the screen's data and appends the current design checksum to
        /// ScreenInfo.LastModifiedTime, so a design change alters that value even when the data is
        /// unchanged.
        /// </summary>
        [OutputCache(Location = OutputCacheLocation.None)]
        public async Task<ActionResult> GetDisplayData(int id, string securityToken)
        {
            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            if (!SecurityToken.Validate(requiredSecurityToken, securityToken))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.Forbidden);
            }

            if (!_tenant.TryGetScreenById(id, out var screen))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_305, $"GetDisplayData was called with an id that does not exist: {id}");
                throw new HttpException(404, $"Screen with id[{id}] does not exist");
            }

            try
            {
                var data = await screen.GetDisplayDataAsync();
                var design = _tenant.Designs.GetDisplayDesign(screen.Type, screen.DesignStyle, Url);
                
                var scrInfo = data.ScreenInfo;
                // Example: a LastModifiedTime of "12:00" with checksum "abc" becomes "12:00 abc".
                // The data object returned by GetDisplayDataAsync is modified in place before
                // serialization.
                scrInfo.LastModifiedTime += " " + design.Checksum;

                return new JsonNetResult(JsonNetResult.JsonContext.WebApi) { Data = data };
            }
            catch (Exception serviceInvocationException)
            {
                var dataSource =
                    DataSourceFunctions.ParseFromDisplayName(_dataRepository.GetRawConfigurationValue(_tenant,
                        x => x.DataSource));

                var serviceErrorInterpretation = new ServiceErrorInterpretation(serviceInvocationException, dataSource);
                
                // Structured entry with screen id, error type, service response error, web
                // exception status and message, plus the exception itself.
                Log.Error(
                    ApplicationLogEvents.ServiceError,
                    "An error occurred while getting display data.",
                    new
                    {
                        screenId = id,
                        errorType = serviceErrorInterpretation.ErrorType,
                        serviceResponseError = serviceErrorInterpretation.ServiceResponseError,
                        webExceptionStatus = serviceErrorInterpretation.WebExceptionStatus,
                        exceptionMessage = serviceErrorInterpretation.ExceptionMessage
                    }, serviceInvocationException);

                throw;
            }
        }

        /// <summary>
        /// Only one tenant, matched by its lowercased name against a fixed value, gets data. Other
        /// tenants receive an empty string and an info log entry before any token check.
        /// </summary>
        [OutputCache(Location = OutputCacheLocation.None)]
        public async Task<string> GetDisplayDataXml(int id, string securityToken)
        {
            if (_tenant.Name.ToLower() != "wilco")
            {
                Log.Info(
                    ApplicationLogEvents.GetDisplayDataXml,
                    "GetDisplayDataXml",
                    new { tenant = _tenant.Name }
                    );
                return string.Empty;
            }

            var requiredSecurityToken =
                _dataRepository.GetRawConfigurationValue(_tenant, x => x.DisplaySolutionSecurityToken);

            // Because the action returns a string, a bad token throws a 403 HttpException instead
            // of returning a status result.
            if (!SecurityToken.Validate(requiredSecurityToken, securityToken))
            {
                throw new HttpException(403, $"Screen with id[{id}] was requested with an invalid security token");
            }

            if (!_tenant.TryGetScreenById(id, out var screen))
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_307, $"GetDisplayData was called with an id that does not exist: {id}");
                throw new HttpException(404, $"Screen with id[{id}] does not exist");
            }

            var result = new MeetingsData();
            // Each display item becomes one Meeting. Formated carries the item's preformatted
            // period text next to the raw Start and End values.
            var meetings = (await screen.GetDisplayDataAsync()).Items.Select(item => new Meeting
                {
                    Subject = item.Title,
                    Owner = new Owner
                    {
                        Name = item.Owner,
                        Email = item.OwnerEmail,
                        Mobile = item.OwnerMobile,
                        Phone = item.OwnerPhone
                    },
                    Period = new Period
                    {
                        Start = item.PeriodDateTimeRange.Start,
                        End = item.PeriodDateTimeRange.End,
                        Formated = item.Period
                    },
                    Room = item.MeetingPlace,
                    Private = item.IsPrivate
                }).ToList();

           result.Meetings = meetings;

            // The formatted XML string becomes the response content.
            return Serializer.SerializeToFormattedXml(result);
        }

        #endregion

        /// <summary>
        /// Single() throws when the tenant has zero or several mobile screens, so Mobile and
        /// GetDisplayDataMobile fail in either case.
        /// </summary>
        private MobileDisplayScreen GetMobileDisplayScreen()
        {
            return _tenant.GetScreens().OfType<MobileDisplayScreen>().Single();
        }
    }

    /// <summary>
    /// Model for the Layout/Screen view in ShowContent. It pairs the screen with the design
    /// resolved for its type and requested style.
    /// </summary>
    public class DisplayDesignScreen
    {
        public DisplayScreen Screen { get; set; }
        public DisplayDesign Design { get; set; }
    }
}
