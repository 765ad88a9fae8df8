/*
 * Tests multi-tenant hosting and the operator's TenantManagerController. MultiTenant turns the
 * process-wide deployment settings into multi-tenant mode with a database of its own, migrates
 * that database, and returns a disposable that removes both keys, so every multi-tenant test wraps
 * its work in a using block. Manager builds the controller for a fresh tenant, NewName supplies
 * unused tenant names, List unwraps a filtered tenant list, and Design asks DesignController for a
 * file on behalf of a tenant. The tests cover trial creation, lookup by subdomain, the access
 * filters, activation codes, licence changes and design upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using RoomMate.Web;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Controllers;
using RoomMate.Web.Data;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using SyreTor.ActionResults;
using SyreTor.Models;
using Tallerel;
using Tallerel.Security;
using Tallerel.Web;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>Multi-tenant hosting (tenants told apart by subdomain) and the operator's tenant manager.</summary>
    public class TenantManagerTests
    {
        // multi-tenant for one test, as a site of its own: deployment settings (Mono's appSettings can't be changed at run time)
        // for the mode and for a database without the single tenant of the other tests; removed after it
        private static IDisposable MultiTenant()
        {
            TestSite.Start();
            // The private static Lazy field is read by reflection; Value forces it to load, so the
            // keys added below go into the dictionary that later reads see.
            var settings = ((Lazy<Dictionary<string, string>>)typeof(DeploymentEnvironment).GetField("Settings", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Value;
            settings["IsMultiTenantHostingEnvironment"] = "true";
            // The multi-tenant database is a separate file under AppData, so the single tenant's
            // database is left alone.
            settings["DatabaseConnectionString"] = "Data Source=" + Path.Combine(TestSite.AppData, "multitenant.db");
            // The context is resolved after the keys are set; initial and then pending migrations
            // bring the new file to the current schema.
            using (var context = IoC.Resolve<StorageContext>())
            {
                context.ApplyInitialMigrations();
                context.ApplyPendingMigrations();
            }
            // Only the two keys are removed, and the database file stays for the next multi-tenant
            // test.
            return new Disposable(() => { settings.Remove("IsMultiTenantHostingEnvironment"); settings.Remove("DatabaseConnectionString"); });
        }

        private static TenantManagerController Manager() => TestSite.Controller<TenantManagerController>(TestSite.NewTenant());

        /// <summary>
        /// Only the name is kept, as a name no tenant has yet.
        /// </summary>
        private static string NewName() => TestSite.NewTenant().Name;

        private static ActionResult Design(Tenant tenant, string relativePath)
        {
            var design = TestSite.Controller<DesignController>(tenant);
            var request = new TestRequest();
            // relativePath is given both in the query string and as the argument.
            request.QueryString["relativePath"] = relativePath;
            design.ControllerContext = new ControllerContext(new TestContext(request), new RouteData(), design);
            return design.Get(relativePath);
        }

        /// <summary>
        /// The casts throw if List returns anything other than a view with this model.
        /// </summary>
        private static List<Tenant> List(TenantManagerController manager, TenantListFilter filter) =>
            ((TenantManagementViewModel)((ViewResult)manager.List(filter)).Model).Tenants;

        [Fact]
        public async Task TheOperatorCreatesATrialTenantWithAnActivationCodeAndFindsItInTheList()
        {
            using (MultiTenant())
            {
                var manager = Manager();
                // The code is built from the new name, so it is unique each time the test runs.
                string name = NewName(), code = "code-" + name;
                manager.ActivationCodesPost(code);
                Assert.Contains(code, (IEnumerable<string>)((ViewResult)manager.ActivationCodes()).Model);

                // CreateTrial takes the name, the data source and the activation code, redirects,
                // and reports its outcome in TempData["alert"].
                Assert.IsType<RedirectToRouteResult>(await manager.CreateTrial(name, "Exchange", code));
                var alert = (string)manager.TempData["alert"];
                Assert.StartsWith("Tenant " + name + " was created successfully. Administrator password: ", alert);

                var model = (TenantManagementViewModel)((ViewResult)manager.List(new TenantListFilter())).Model;
                var tenant = Assert.Single(model.Tenants, x => x.Name == name);
                Assert.Equal(name + "@display.example", tenant.Administrator.Email);
                // The generated password is the last space-separated word of the alert, and it
                // validates against the stored administrator password.
                Assert.True(Tallerel.Cryptography.PasswordGenerator.ValidatePassword(tenant.Administrator.GetPassword(), alert.Split(' ').Last()));
                Assert.Equal(new[] { code, "Trial", "Simulated (Public trial)", "Exchange" },
                    new[] { model.GetActivationCode(tenant), model.GetLicenseStatus(tenant), model.GetTenantType(tenant), model.GetDataSourceName(tenant) });
                Assert.DoesNotContain(List(manager, new TenantListFilter { Type = "Production" }), x => x.Name == name);
                // Both filters apply together: the tenant matches Exchange and Trial, and
                // Production excludes it.
                Assert.Contains(List(manager, new TenantListFilter { DataSource = "Exchange", License = "Trial" }), x => x.Name == name);

                manager.Evict(new[] { name });
                Assert.DoesNotContain(List(manager, new TenantListFilter()), x => x.Name == name);
                // Evict removes the tenant from the list and deletes its storage folder.
                Assert.False(tenant.StoragePath.Exists);
            }
        }

        [Fact]
        public async Task ATenantAnswersUnderItsOwnSubdomainAndTheTenantManagerOnlyUnderAdminToTheOperator()
        {
            using (MultiTenant())
            {
                var manager = Manager();
                string a = NewName(), b = NewName();
                // A null activation code is accepted here.
                await manager.CreateTrial(a, "Exchange", null);
                await manager.CreateTrial(b, "Exchange", null);

                // Tenant.GetCurrentTenant: the host's subdomain names the tenant; admin.<host> and a bare address are no tenant's
                var tenantA = Tenant.GetTenantByName(HttpContextUtils.GetSubdomain(a + ".screenhost.example"));
                Assert.Equal(a + "@display.example", tenantA.Administrator.Email);
                Assert.Equal(b + "@display.example", Tenant.GetTenantByName(HttpContextUtils.GetSubdomain(b + ".screenhost.example")).Administrator.Email);
                Assert.NotEqual(tenantA.StoragePath.Path, Tenant.GetTenantByName(b).StoragePath.Path);
                // Only the admin subdomain counts as the tenant manager's host; a tenant's
                // subdomain does not.
                Assert.False((a + ".screenhost.example").IsTenantManagerUrlContext());
                Assert.True("admin.screenhost.example".IsTenantManagerUrlContext());
                // An IP address has no subdomain, so no tenant can be derived from it.
                Assert.Null(HttpContextUtils.GetSubdomain("127.0.0.1"));
                // an unknown subdomain is an uninhabited tenant (the controller factory sends it to Setup), a reserved one is illegal
                Assert.True(Tenant.GetTenantByName(NewName()).IsUninhabited);
                Assert.False(Tenant.GetTenantByName("www").HasLegalTenantName);
                // A rejected name is reported in the alert rather than thrown, as is an existing
                // name below.
                await manager.CreateTrial("admin", "Exchange", null);
                Assert.Contains("illegal characters", manager.TempData["alert"].ToString());
                await manager.CreateTrial(a, "Exchange", null);
                Assert.Contains("already exists", manager.TempData["alert"].ToString());

                var filter = new AccessibleFromAdminSubdomainOnlyAttribute();
                var onTenant = new ActionExecutingContext { HttpContext = new TestContext(new TestRequest(url: "http://" + a + ".screenhost.example/TenantManager/List")) };
                filter.OnActionExecuting(onTenant);
                // On a tenant's host the filter sets a 404 result, so the action does not run.
                Assert.Equal(404, ((HttpStatusCodeResult)onTenant.Result).StatusCode);
                var onAdmin = new ActionExecutingContext { HttpContext = new TestContext(new TestRequest(url: "http://admin.screenhost.example/TenantManager/List")) };
                filter.OnActionExecuting(onAdmin);
                // On the admin host the filter leaves Result null and the action runs.
                Assert.Null(onAdmin.Result);

                // the operator's cookie names admin@company.example; a tenant administrator's "<tenant>/<email>" has no TenantAdmin role
                var operatorContext = new TestContext(new TestRequest(url: "http://admin.screenhost.example/")) { User = new TenantPrincipal(new GenericIdentity(AppUser.TenantAdmin.Email), AppUser.TenantAdmin) };
                Assert.True(new RequireTenantAdmin().Authorizes(operatorContext));
                // A tenant administrator's identity name has the form tenant/email, and it is
                // refused even on the admin host.
                var tenantContext = new TestContext(new TestRequest(url: "http://admin.screenhost.example/")) { User = new TenantPrincipal(new GenericIdentity(a + "/" + tenantA.Administrator.Email), tenantA.Administrator) };
                Assert.False(new RequireTenantAdmin().Authorizes(tenantContext));
            }
        }

        [Fact]
        public void AccountCreationAsksForAnActivationCodeOfTheTenantManagerOnlyWhenMultiTenant()
        {
            var code = "code-" + NewName();
            // Only the ActivationCode property is validated, through its data annotations.
            Func<string, bool> valid = value => Validator.TryValidateProperty(value,
                new ValidationContext(new CreateAccountViewModel()) { MemberName = "ActivationCode" }, new List<ValidationResult>());
            // Outside multi-tenant mode a missing code passes.
            Assert.True(valid(null));
            using (MultiTenant())
            {
                var manager = Manager();
                manager.ActivationCodesPost(code);
                Assert.False(valid(null));
                Assert.False(valid("no-such-code"));
                Assert.True(valid(code));
                manager.DeleteActivationCode(code);
                // Once deleted, a code that passed before is refused.
                Assert.False(valid(code));
            }
        }

        [Fact]
        public async Task ATrialLicenceIsRenewedOrTurnedIntoAPartnerLicenceOnlyWhileItIsATrial()
        {
            using (MultiTenant())
            {
                var manager = Manager();
                var name = NewName();
                await manager.CreateTrial(name, "Exchange", null);
                var tenant = Tenant.GetTenantByName(name);

                manager.RenewTrialLicense(name, "abc");
                // Non-numeric days are reported in the alert rather than thrown.
                Assert.Contains("The supplied number of days are invalid", manager.TempData["alert"].ToString());
                manager.RenewTrialLicense(name, "90");
                // Ninety days are counted from today in UTC, and only the date part is compared.
                Assert.Equal(DateTime.UtcNow.Date.AddDays(90), tenant.License.Expiration.Date);
                Assert.True(tenant.License.IsTrial);

                manager.CreatePartnerLicense(name);
                Assert.True(tenant.License.IsPartnerLicense);
                Assert.False(tenant.License.IsTrial);
                Assert.Contains(List(manager, new TenantListFilter { License = "Partner" }), x => x.Name == name);
                // Once the licence is a partner licence, both operations throw exactly Exception,
                // since Assert.Throws does not accept derived types.
                Assert.Throws<Exception>(() => manager.RenewTrialLicense(name, "30"));
                Assert.Throws<Exception>(() => manager.CreatePartnerLicense(name));
            }
        }

        [Fact]
        public async Task ADesignPackageUploadedToANewTenantGivesItsScreensTheDesign()
        {
            using (MultiTenant())
            {
                var manager = Manager();
                var name = NewName();
                await manager.CreateTrial(name, "Exchange", null);
                var package = new MemoryStream();
                // leaveOpen keeps the memory stream usable after disposing the archive, which
                // writes the archive's directory into it.
                using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
                    foreach (var (entry, text) in new[] { ("css/style.css", "body { color: red; }"), ("js/screen.js", "var acme = 1;") })
                        using (var writer = new StreamWriter(zip.CreateEntry("1920x1080/Room/Acme/Base/" + entry).Open()))
                            writer.Write(text);

                // The package is passed as a file name and its bytes.
                manager.UploadCustomDesigns(name, new Upload("designs.zip", package.ToArray()));
                Assert.Equal("Package was succesfully uploaded to Tenant: " + name, manager.TempData["alert"].ToString());
                // The uploaded Acme style appears among the tenant's Room design styles.
                Assert.Contains(Tenant.GetTenantByName(name).GetDesignStyles(DisplayScreenType.Room), x => x.StyleId == "Acme");

                // its files are its own: another tenant asking first for the same path neither gets them nor hides them
                Assert.Same(HttpStatusCodeActionResult.NotFound, Design(TestSite.NewTenant(), "Room/Acme/Base/js/screen.js"));
                // The owner then gets the uploaded file's text, read back from the bytes of the
                // returned file result.
                Assert.Equal("var acme = 1;", new StreamReader(new MemoryStream(((FileContentResult)Design(Tenant.GetTenantByName(name), "Room/Acme/Base/js/screen.js")).FileContents)).ReadToEnd());
            }
        }

        /// <summary>
        /// Exposes the protected AuthorizeCore so a test can call it with its own HttpContext.
        /// </summary>
        private class RequireTenantAdmin : RequireTenantAdminAttribute
        {
            public bool Authorizes(HttpContextBase context) => AuthorizeCore(context);
        }
    }
}
