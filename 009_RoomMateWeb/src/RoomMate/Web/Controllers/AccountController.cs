/*
 * Handles the one administrator account of the current tenant: logging on and off, password
 * recovery, first-time account creation, editing the account, the help-panel preference and a test
 * email. Logging on checks the email without regard to case and checks the password against the
 * stored value. On success it writes the ShowHelp cookie and then calls
 * SignInAndSendUserToHomePage, which Create also uses after it builds a new tenant. Password
 * recovery and password changes both store an SHA512 password through
 * tenant.UpdateAdministratorUser. Edit and Update pass the model through TempData["Model"] so the
 * page can be shown again after a redirect.
 */
using SyreTor.Models;
using SyreTor.Security;
using SyreTor.Services;
using RoomMate.Web.Tenancy;
using RoomMate.Web.Models;
using System;
using System.Threading.Tasks;
using System.Web.Mvc;
using SyreTor.ActionResults;
using SyreTor.ActionFilters;
using SyreTor.Helpers;
using SyreTor.Localization;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Domain;
using RoomMate.Web.Mapping;
using AppUser = SyreTor.Models.AppUser;
using Tallerel;
using Cryptography = Tallerel.Cryptography;
using static SyreTor.Localization.Localizer;

namespace RoomMate.Web.Controllers
{
    /// <summary>
    /// Actions that read or change an account use the Administrator of the tenant returned by
    /// ITenantContext. No other user is looked up.
    /// </summary>
    public class AccountController : Controller
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IEmailService _emailService;
        private readonly ICookieService _cookieService;
        private readonly ITenantContext _tenantContext;

        public AccountController(
            IAuthenticationService authenticationService,
            IEmailService emailService,
            ICookieService cookieService,
            ITenantContext tenantContext)
        {
            _authenticationService = authenticationService;
            _emailService = emailService;
            _cookieService = cookieService;
            _tenantContext = tenantContext;
        }

        public ActionResult LogOn(string redirectUrl)
        {
            // The redirect target is kept only when Url.IsLocalUrl accepts it, so a logon link
            // cannot send the user to another host. Otherwise it is null and sign-in ends on
            // Home/Index.
            var model = new LogOnViewModel { RedirectUrl = Url.IsLocalUrl(redirectUrl) ? redirectUrl : null };
            return View("LogOn", model);
        }

        public ActionResult LogOut()
        {
            // After sign-out the redirect goes to Home/Index, which then chooses a page for a
            // visitor who is not logged in.
            _authenticationService.SignOut();
            Log.Info(UncategorizedLogEvents.Uncategorized_283, "Administrator logged out");
            return RedirectToAction("Index", "Home");
        }

        [HttpGet]
        public ActionResult SendPasswordGet()
        {
            // A model left in TempData by an earlier request is shown instead of an empty form.
            // Reading TempData marks the entry for removal.
            if (TempData["Model"] != null)
            {
                return View("SendPassword", TempData["Model"]);
            }

            return View("SendPassword", new SendEmailViewModel());
        }


        [HttpPost]
        public ActionResult UpdateHelp(bool show)
        {
            var tenant = _tenantContext.GetTenant();
            var user = tenant.Administrator;

            // The store and the cookie are written only when the flag actually changes. The cookie
            // holds lowercase "true" or "false", the same form that Authenticate and Create write.
            if (user.ShowHelp != show)
            {
                user.ShowHelp = show;
                _cookieService.SetValueFromCookie("ShowHelp", show.ToString().ToLower());
                tenant.UpdateAdministratorUser(user);
            }

            return new EmptyResult();
        }



        [HttpPost]
        public ActionResult SendPassword(SendEmailViewModel model)
        {
            if (ModelState.IsValid)
            {
                var tenant = _tenantContext.GetTenant();
                var user = tenant.Administrator;
                // Recovery goes on only when the submitted address matches the administrator's
                // address, ignoring case. Any other address gets a field error and no mail is
                // sent.
                if (user.Email.Equals(model.Email, StringComparison.OrdinalIgnoreCase))
                {
                    // The Password object provides both StoredPassword, which replaces the saved
                    // value, and OriginalPassword, which is put in the mail. The new value is
                    // saved before the mail is sent.
                    var pwd = new Cryptography.Password(Cryptography.PasswordType.SHA512);
                    user.Password = pwd.StoredPassword;
                    tenant.UpdateAdministratorUser(user);
                    var passwordMailModel = new PasswordMailViewModel { Email = user.Email, Password = pwd.OriginalPassword };
                    // The Razor view is rendered to a string, and that string becomes the HTML
                    // body of the recovery email.
                    var renderedView = StringRenderer.RenderView("~/Views/Account/PasswordMail.cshtml", passwordMailModel);
                    _emailService.SendEmail(model.Email, Localize(Labels.PasswordRecoveryEmailSubject), renderedView, EmailPriority.High, EmailLogInfo.None);
                    // The cast to object selects View(string, object). Without it, the email
                    // string would bind to the master-page-name parameter of View(string, string).
                    return View("NewPasswordSent", (object)user.Email);
                }

                model.AddError("");
                ModelState.AddModelError("Email", Localize(Messages.InvalidEmail));
            }

            return View("SendPassword", model);
        }

        [HttpPost]
        public ActionResult SendTestEmail()
        {
            var adminEmail = _tenantContext.GetTenant().Administrator.Email;
            var emailSubject = Localize(Messages.EmailTestSubject, "Display");
            var renderedMessage = Localize(Messages.EmailTestBody, "Display");
            // SendEmail returns a bool. It selects the success or the error message, and each is
            // formatted with the administrator's address into a JSON object with one result field.
            var sendSuccess = _emailService.SendEmail(adminEmail, emailSubject, renderedMessage, EmailPriority.Normal, EmailLogInfo.None);
            return new JsonNetResult
            {
                Data = new
                {
                    result = sendSuccess ? string.Format(Localize(Messages.EmailTestResult), adminEmail) : string.Format(Localize(Messages.EmailTestResultError), adminEmail)
                }
            };
        }

        [HttpPost]
        public ActionResult Authenticate(LogOnViewModel model)
        {
            if (ModelState.IsValid)
            {
                var user = _tenantContext.GetTenant().Administrator;
                
                // Both checks must pass. A failure adds one field error on Password and one
                // summary error, and neither says whether the email or the password was wrong.
                if (model.Email.Equals(user.Email, StringComparison.OrdinalIgnoreCase) && Cryptography.PasswordGenerator.ValidatePassword(user.GetPassword(), model.Password))
                {
                    // The cookie is refreshed from the stored ShowHelp flag so the signed-in pages
                    // follow this account's setting.
                    _cookieService.SetValueFromCookie("ShowHelp", user.ShowHelp.ToString().ToLower());
                    // The posted RedirectUrl comes from the form, so it is checked with IsLocalUrl
                    // again rather than trusted from LogOn.
                    return SignInAndSendUserToHomePage(user, model.RememberMe, Url.IsLocalUrl(model.RedirectUrl) ? model.RedirectUrl : null);
                }

                ModelState.AddModelError("Password", Localize(Messages.SiteErrorsInvalidEmailOrPassword));
                model.AddError(Localize(Messages.SiteErrorsUserCannotBeLoggedOn));
            }
            else
            {
                // When model binding fails, only the summary error is added and no field error is
                // added.
                model.AddError(Localize(Messages.SiteErrorsUserCannotBeLoggedOn));
            }

            return View("LogOn", model);
        }

        /// <summary>
        /// Shared by Authenticate and Create. It logs the event, signs the user in, and redirects
        /// to redirectUrl when one is given, otherwise to Home/Index.
        /// </summary>
        private ActionResult SignInAndSendUserToHomePage(AppUser user, bool rememberMe, string redirectUrl = null)
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_284, "Administrator logged on...");
            _authenticationService.SignIn(user, rememberMe, false);
            if (redirectUrl != null)
            {
                return Redirect(redirectUrl);
            }
            return RedirectToAction("Index", "Home");
        }

        [HttpPost]
        [SkipCheckLicense]
        public async Task<ActionResult> Create(CreateAccountViewModel model)
        {
            var tenant = _tenantContext.GetTenant();
            // An existing administrator means the account was already set up, so Create works only
            // once per tenant and later posts just go home.
            if (tenant.Administrator != null)
            {
                return RedirectToAction("Index", "Home");
            }
            if (!ModelState.IsValid)
            {
                model.AddError(Localize(Messages.AccountCreationFailed));
                // The creation form belongs to the Setup page, so validation errors are shown on
                // that view rather than on an Account view.
                return View("~/Views/Setup/Index.cshtml", model);
            }

            if (SyreTor.Constants.IsMultiTenant)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_285, "Creating new tenant: " + tenant);
            }

            // CreateNew returns a new tenant that replaces the local variable, and its
            // Administrator is the one signed in. The data source name from the form is converted
            // with ParseFromDisplayName. A new account starts with help shown and rememberMe set
            // to false.
            tenant = await Tenant.CreateNew(tenant.Name, DataSourceFunctions.ParseFromDisplayName(model.DataSource), model.Email, model.Password, model.ActivationCode);
            _cookieService.SetValueFromCookie("ShowHelp", "true");
            return SignInAndSendUserToHomePage(tenant.Administrator, false);
        }

        [TreeMenuSelector(TreeMenuId.Settings)]
        [RequireLogin]
        [AjaxPartial(MasterPage = "_Empty")]
        public ActionResult Edit()
        {
            // After Update redirects here, the model it put in TempData is shown with its success
            // message instead of a fresh mapping.
            if (TempData["Model"] != null)
            {
                return View(TempData["Model"]);
            }

            var editAccountModel = _tenantContext.GetTenant().Administrator.MapToViewModel();
            return View("Edit", editAccountModel);
        }

        [HttpPost]
        [TreeMenuSelector(TreeMenuId.Settings)]
        [RequireLogin]
        public ActionResult Update(EditAccountViewModel model)
        {
            if (ModelState.IsValid)
            {
                var tenant = _tenantContext.GetTenant();
                var user = tenant.Administrator;
                // A null password leaves the stored password as it is, so the form can change only
                // the email.
                if (model.Password != null)
                {
                    var pwd = Cryptography.PasswordGenerator.GeneratePassword(model.Password, Cryptography.PasswordType.SHA512);
                    user.Password = pwd.StoredPassword;
                }
                
                user.Email = model.Email;
                tenant.UpdateAdministratorUser(user);
                model.AddSuccess(Localize(Messages.SiteMessagesSettingsUpdated));
                // The model is stored in TempData before the redirect to Edit, so refreshing the
                // page does not post the form again.
                TempData["Model"] = model;
                return RedirectToAction("Edit");
            }
            model.AddError(Localize(Messages.SiteMessagesUpdateFailed));
            return View("Edit", model);
        }

        [Demo.DemoOnly]
        public ActionResult ResetDemoAccount()
        {
            var tenant = _tenantContext.GetTenant();
            // The tenant is evicted first, and then the redirect to LogOut ends the session.
            tenant.Evict();
            return RedirectToAction("LogOut");
        }
    }
}
