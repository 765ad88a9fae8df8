/*
 * Tests first-run setup and the administrator's log-on on AccountController, resolved from the
 * app's container with two replacements. TenantOf fixes the tenant context to the test's tenant,
 * and SignIns records each signed-in email instead of writing a cookie. Post binds a form string
 * with MVC's own binder into the controller's ModelState, so validation errors appear as they
 * would in a request. Create also redirects Tenant.TenantFactory for the length of the call, so
 * account creation finds the test's tenant by name. Tests then check the redirect home, the
 * recorded sign-ins and the tenant's state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using RoomMate.Web.Controllers;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using SyreTor.Models;
using SyreTor.Security;
using Tallerel.InversionOfControl;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>First-run setup (Setup/Index -> Account/Create) and the administrator's log-on.</summary>
    public class SetupTests
    {
        // the controller's tenant context and sign-in (forms cookie) for the test's tenant; everything else from the app's container
        private class TenantOf : ITenantContext
        {
            /// <summary>
            /// Fixed at construction; GetAllTenants reports only this tenant.
            /// </summary>
            private readonly Tenant _tenant;
            public TenantOf(Tenant tenant) => _tenant = tenant;
            public Tenant GetTenant() => _tenant;
            public IEnumerable<Tenant> GetAllTenants() => new[] { _tenant };
        }

        private class SignIns : IAuthenticationService
        {
            /// <summary>
            /// Emails in sign-in order. SignOut empties the list, and IsUserLoggedIn is true while
            /// it has any entry.
            /// </summary>
            public readonly List<string> Users = new List<string>();
            public void SignIn(AppUser person, bool isPersistent, bool isWindowsAuthenticated) => Users.Add(person.Email);
            public void SignOut() => Users.Clear();
            public bool IsUserLoggedIn() => Users.Any();
            /// <summary>
            /// This replacement always returns null.
            /// </summary>
            public IIdentity GetActiveIdentity() => null;
        }

        private static AccountController Account(Tenant tenant, SignIns signIns)
        {
            // Both replacements are registered before the controller is resolved, so its
            // constructor receives them.
            var controller = ObjectFactory.Container.With<ITenantContext>(new TenantOf(tenant)).With<IAuthenticationService>(signIns).GetInstance<AccountController>();
            controller.ControllerContext = new ControllerContext(new TestContext(), new RouteData(), controller);
            // Links are built from the global route table with the controller's empty route data.
            controller.Url = new UrlHelper(controller.ControllerContext.RequestContext, RouteTable.Routes);
            return controller;
        }

        // the form bound to the action's model as MVC does it (data annotations, class-level PropertiesMustMatch)
        private static T Post<T>(Controller controller, string form)
        {
            var values = new NameValueCollection();
            // Values are not URL-decoded and each pair needs an '='. A repeated key keeps all its
            // values, as with EULA=true&EULA=false.
            foreach (var pair in form.Split('&').Select(x => x.Split('=')))
                values.Add(pair[0], pair[1]);
            // The controller's own ModelState is used, so binding and validation errors land where
            // the action and the tests read them.
            var context = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(T)),
                ModelState = controller.ModelState,
                ValueProvider = new NameValueCollectionValueProvider(values, CultureInfo.InvariantCulture)
            };
            // The binder is the one MVC registers for T, which also runs the model's validation.
            return (T)ModelBinders.Binders.GetBinder(typeof(T)).BindModel(controller.ControllerContext, context);
        }

        // Tenant.CreateNew looks the new tenant up by name; the single-tenant factory would give the site's own (set-up) tenant
        private static async Task<ActionResult> Create(Tenant tenant, AccountController account, string form)
        {
            // The previous factory is kept so it can be restored in finally even if Create throws.
            var factory = Tenant.TenantFactory;
            // Only the test tenant's name is answered here; every other name goes to the previous
            // factory.
            Tenant.TenantFactory = name => name == tenant.Name ? tenant : factory(name);
            try { return await account.Create(Post<CreateAccountViewModel>(account, form)); }
            finally { Tenant.TenantFactory = factory; }
        }

        /// <summary>
        /// Both the action and the controller of the redirect are compared in one assertion.
        /// </summary>
        private static void AssertRedirectHome(ActionResult result) =>
            Assert.Equal(new object[] { "Index", "Home" }, new[] { ((RedirectToRouteResult)result).RouteValues["action"], ((RedirectToRouteResult)result).RouteValues["controller"] });

        [Fact]
        public async Task ANewSiteCreatesTheAdministratorWithATrialLicenceAndLogsOnWithIt()
        {
            var tenant = TestSite.NewTenant();
            Assert.IsType<CreateAccountViewModel>(((ViewResult)new SetupController().Index()).Model);
            var signIns = new SignIns();

            // EULA is posted twice, as a check box and its hidden field post it; MVC's bool
            // binding takes the first value, true.
            AssertRedirectHome(await Create(tenant, Account(tenant, signIns), "Email=admin@company.example&Password=Secret1&RepeatPassword=Secret1&DataSource=Xml&EULA=true&EULA=false"));
            Assert.Equal(new[] { "admin@company.example" }, signIns.Users);
            Assert.False(tenant.IsUninhabited);
            Assert.Equal("Xml", tenant.GetDataSource().DisplayName);
            Assert.True(tenant.License.IsTrial && !tenant.License.IsExpired);
            // Setup writes the licence file into the tenant's folder.
            Assert.True(tenant.GetFilePath("Tallerel.lic").Exists);

            signIns.SignOut();
            var account = Account(tenant, signIns);
            // The email is accepted in a different case, and the recorded sign-in uses the stored
            // lowercase email.
            AssertRedirectHome(account.Authenticate(Post<LogOnViewModel>(account, "Email=ADMIN@company.example&Password=Secret1&RememberMe=false")));
            Assert.Equal(new[] { "admin@company.example" }, signIns.Users);
            // once set up, Account/Create changes nothing
            AssertRedirectHome(await Create(tenant, Account(tenant, signIns), "Email=other@company.example&Password=Secret2&RepeatPassword=Secret2&DataSource=Xml&EULA=true"));
            // The second creation still redirects home, but the administrator stays the first one.
            Assert.Equal("admin@company.example", tenant.Administrator.Email);
        }

        [Fact]
        public async Task WrongInputComesBackToTheFormWithItsMessageAndAWrongPasswordIsRefused()
        {
            var tenant = TestSite.NewTenant();
            var signIns = new SignIns();
            // Each row holds a form, the ModelState key its error is under, and the message. The
            // password mismatch is a class-level error, so its key is the empty string.
            foreach (var (form, field, message) in new[]
            {
                ("Email=&Password=Secret1&RepeatPassword=Secret1&DataSource=Xml&EULA=true", "Email", "The field Email is required."),
                ("Email=admin@company.example&Password=Secret1&RepeatPassword=Secret2&DataSource=Xml&EULA=true", "", "The fields Password and RepeatPassword do not match."),
                ("Email=admin@company.example&Password=Secret1&RepeatPassword=Secret1&DataSource=Xml&EULA=false", "EULA", "The field EULA is invalid."),
            })
            {
                // A new controller for each row starts with an empty ModelState, so Single sees
                // only that row's error.
                var account = Account(tenant, signIns);
                var view = (ViewResult)await Create(tenant, account, form);
                Assert.Equal("~/Views/Setup/Index.cshtml", view.ViewName);
                Assert.Equal(message, account.ModelState[field].Errors.Single().ErrorMessage);
                // A rejected form leaves the tenant without inhabitants, so the next row and the
                // valid creation below start from the same state.
                Assert.True(tenant.IsUninhabited);
            }

            await Create(tenant, Account(tenant, signIns), "Email=admin@company.example&Password=Secret1&RepeatPassword=Secret1&DataSource=Xml&EULA=true");
            signIns.SignOut();
            var logOn = Account(tenant, signIns);
            // A wrong password returns the LogOn view with the error on Password, and nobody is
            // signed in.
            var result = (ViewResult)logOn.Authenticate(Post<LogOnViewModel>(logOn, "Email=admin@company.example&Password=Wrong1&RememberMe=false"));
            Assert.Equal("LogOn", result.ViewName);
            Assert.Equal("Site errors invalid email or password", logOn.ModelState["Password"].Errors.Single().ErrorMessage);
            Assert.Empty(signIns.Users);
        }

        [Fact]
        public async Task ADemoAccountGetsDemoScreensAlsoWithoutRoomDiscoveryAndItsResetLeavesTheSiteToANewSetUp()
        {
            var tenant = TestSite.NewTenant();
            var signIns = new SignIns();
            // After this creation the tenant is a demo tenant and has demo screens such as
            // Reception.
            await Create(tenant, Account(tenant, signIns), "Email=demo@display.example&Password=Secret1&RepeatPassword=Secret1&DataSource=Xml&EULA=true");
            Assert.True(tenant.IsDemoTenant);
            Assert.Contains(tenant.GetScreens(), x => x.Name == "Reception");
            // The tenant's database id is read before the reset so its rows can be looked up
            // afterwards.
            var id = TestSite.Query("SELECT Id FROM Tenant WHERE Name = '" + tenant.Name + "'").Single();

            Assert.Equal("LogOut", ((RedirectToRouteResult)Account(tenant, signIns).ResetDemoAccount()).RouteValues["action"]);
            Assert.True(tenant.IsUninhabited); // the factory sends the site to Setup again
            // UNION ALL makes any remaining user or screen row of this tenant fail the Empty
            // check.
            Assert.Empty(TestSite.Query("SELECT Id FROM AppUser WHERE TenantId = " + id + " UNION ALL SELECT Id FROM DisplayScreen WHERE TenantId = " + id));
            // the browser is still signed in and the licence is gone (as the test site's own tenant has none): the factory's Setup/Index
            // and the form's Account/Create pass the licence gate
            Assert.Null(TestSite.LicenceGate("Index", typeof(SetupController)));
            Assert.Null(TestSite.LicenceGate("Create", typeof(AccountController)));

            // A new setup after the reset works again and gives a fresh trial licence.
            AssertRedirectHome(await Create(tenant, Account(tenant, signIns), "Email=admin@acme.example&Password=Secret1&RepeatPassword=Secret1&DataSource=Xml&EULA=true"));
            Assert.True(tenant.License.IsTrial && !tenant.License.IsExpired);
        }

    }
}
