using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.Data.Sqlite;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Controllers;
using RoomMate.Web.Data.Caching;
using RoomMate.Web.Tenancy;
using Tallerel.InversionOfControl;

namespace RoomMate.Tests
{
    /// <summary>
    /// The application started once per test run, in-process, in a temporary site folder whose App_Data holds what an old
    /// version left (XML storage of the first schema) and the SQLite file. Each test that needs a fresh site takes a tenant of its own.
    /// Under Mono, a System.Web HttpContext or HttpRuntime touched outside hosting replaces the test's App.config: avoid them.
    /// </summary>
    public static class TestSite
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "RoomMateTests-" + Guid.NewGuid());
        public static readonly string AppData = Directory.CreateDirectory(Path.Combine(Root, "App_Data")).FullName;

        // XML storage of the first schema, as an old version left it (also MigrationTests')
        internal const string Languages = "<LanguageCollection><Language><Id>1</Id><name>English</name><language_code>en-US</language_code></Language></LanguageCollection>";
        internal const string Configuration = "<RawConfigurationCollection><RawConfiguration><TimeZone>UTC</TimeZone></RawConfiguration></RawConfigurationCollection>";
        internal const string AppUsers = "<AppUserCollection><AppUser><Email>admin@company.example</Email><Password>x</Password></AppUser></AppUserCollection>";
        internal const string BoardRoomScreen = "<DisplayScreen type=\"RoomDisplayScreen\"><Id>1</Id><IsActive>true</IsActive><Style>Default</Style><RoomAtDisplay><Name>Board Room</Name><Address>boardroom@company.example</Address></RoomAtDisplay></DisplayScreen>";

        static TestSite()
        {
            File.WriteAllText(Path.Combine(AppData, "LanguageCollection.xml"), Languages);
            File.WriteAllText(Path.Combine(AppData, "RawConfigurationCollection.xml"), Configuration);
            File.WriteAllText(Path.Combine(AppData, "AppUserCollection.xml"), AppUsers);
            File.WriteAllText(Path.Combine(AppData, "DisplayScreenCollection.xml"), "<DisplayScreenCollection>" + BoardRoomScreen + "</DisplayScreenCollection>");
            Paths.Server = new TempServer(Root);
            Directory.CreateDirectory(Path.Combine(Root, "Content", "SampleImages", "Default")); // what a new tenant's images start from
            Directory.CreateDirectory(Path.Combine(Root, "Content", "SampleImages", "Demo")); // and a demo tenant's
            AppDomain.CurrentDomain.SetData("DataDirectory", AppData); // App.config: Data Source=|DataDirectory|storage.db

            BootStrapper.Instance.InitializeApplication();

            // the registered repository cache is HttpRuntime.Cache (see above)
            ObjectFactory.Initialize(x => x.For<IRepositoryCache>().Use<NoOpRepositoryCache>());
        }

        /// <summary>Runs the start (once).</summary>
        public static void Start()
        {
        }

        /// <summary>A tenant of its own (folder tenant_&lt;name&gt;), not yet set up.</summary>
        public static Tenant NewTenant()
        {
            return new TestTenant("t" + Guid.NewGuid().ToString("N").Substring(0, 10));
        }

        /// <summary>A tenant of its own set up as Account/Create does it (administrator, trial licence, data source).</summary>
        public static async System.Threading.Tasks.Task<Tenant> NewTenant(string dataSource, string administrator = "admin@company.example", string name = null)
        {
            var tenant = name == null ? NewTenant() : new TestTenant(name); // (Tenant.CreateNew finds the single tenant by any name)
            await (System.Threading.Tasks.Task)typeof(Tenant).GetMethod("Create", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(tenant, new object[] { RoomMate.Web.Domain.DataSourceFunctions.ParseFromDisplayName(dataSource), administrator, "Secret123!" });
            return tenant;
        }

        /// <summary>A controller built by the application's container for that tenant.</summary>
        public static T Controller<T>(Tenant tenant) where T : IController => ObjectFactory.Container.With(tenant).GetInstance<T>();

        /// <summary>What the licence gate (CheckLicenseAttribute, run for every action) does with a request to that action: null lets it through.</summary>
        public static ActionResult LicenceGate(string action, Type controllerType, bool authenticated = true, bool ajax = false)
        {
            var context = new TestContext(new TestRequest { Authenticated = authenticated, Ajax = ajax });
            var descriptor = new ReflectedActionDescriptor(controllerType.GetMethods().First(m => m.Name == action), action, new ReflectedControllerDescriptor(controllerType));
            var filterContext = new ActionExecutingContext(new ControllerContext(context, new RouteData(), new SetupController()), descriptor, new Dictionary<string, object>());
            new CheckLicenseAttribute().OnActionExecuting(filterContext);
            return filterContext.Result;
        }

        /// <summary>The first column of the rows the query gives on the site's database.</summary>
        public static List<string> Query(string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(AppData, "storage.db")))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                var result = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        result.Add(Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture));
                return result;
            }
        }

        /// <summary>A service of the EWS stand-in (stubs/ExchangeWebServices), as its service account by default.</summary>
        public static ExchangeService Ews(ExchangeVersion version = ExchangeVersion.Exchange2013_SP1, TimeZoneInfo zone = null, ExchangeCredentials credentials = null) =>
            new ExchangeService(version, zone ?? TimeZoneInfo.Utc)
            {
                Url = new Uri("https://exchange.contoso.example/EWS/Exchange.asmx"),
                Credentials = credentials ?? new WebCredentials("roommate@contoso.example", "RoomMate-2024")
            };

        private class TestTenant : Tenant
        {
            public TestTenant(string name) : base(name)
            {
            }
        }

        private class TempServer : HttpServerUtilityBase
        {
            private readonly string _root;
            public TempServer(string root) => _root = root;
            public override string MapPath(string path) => Path.Combine(_root, path.TrimStart('~', '/'));
        }
    }
}
