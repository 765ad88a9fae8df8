using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using RoomMate.Web;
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

        static TestSite()
        {
            File.WriteAllText(Path.Combine(AppData, "LanguageCollection.xml"), "<LanguageCollection><Language><Id>1</Id><name>English</name><language_code>en-US</language_code></Language></LanguageCollection>");
            File.WriteAllText(Path.Combine(AppData, "RawConfigurationCollection.xml"), "<RawConfigurationCollection><RawConfiguration><TimeZone>UTC</TimeZone></RawConfiguration></RawConfigurationCollection>");
            File.WriteAllText(Path.Combine(AppData, "AppUserCollection.xml"), "<AppUserCollection><AppUser><Email>admin@company.example</Email><Password>x</Password></AppUser></AppUserCollection>");
            File.WriteAllText(Path.Combine(AppData, "DisplayScreenCollection.xml"), "<DisplayScreenCollection><DisplayScreen type=\"RoomDisplayScreen\"><Id>1</Id><IsActive>true</IsActive><Style>Default</Style><RoomAtDisplay><Name>Board Room</Name><Address>boardroom@company.example</Address></RoomAtDisplay></DisplayScreen></DisplayScreenCollection>");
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
            Start();
            return new TestTenant("t" + Guid.NewGuid().ToString("N").Substring(0, 10));
        }

        /// <summary>A tenant of its own set up as Account/Create does it (administrator, trial licence, data source).</summary>
        public static async System.Threading.Tasks.Task<Tenant> NewTenant(string dataSource, string administrator = "admin@company.example")
        {
            var tenant = NewTenant(); // (Tenant.CreateNew finds the single tenant by any name)
            await (System.Threading.Tasks.Task)typeof(Tenant).GetMethod("Create", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(tenant, new object[] { RoomMate.Web.Domain.DataSourceFunctions.ParseFromDisplayName(dataSource), administrator, "Secret123!" });
            return tenant;
        }

        /// <summary>A controller built by the application's container for that tenant.</summary>
        public static T Controller<T>(Tenant tenant) where T : IController => ObjectFactory.Container.With(tenant).GetInstance<T>();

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
