using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RoomMate.Web;
using SyreTor.Controllers;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>The application's own start, in-process, against a temporary site folder (its App_Data holds the SQLite file).</summary>
    public class StartTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "StartTests-" + Guid.NewGuid());

        private readonly HttpServerUtilityBase _server = Paths.Server;

        public void Dispose()
        {
            Paths.Server = _server;
            AppDomain.CurrentDomain.SetData("DataDirectory", null);
            Directory.Delete(_root, true);
        }

        private class TempServer : HttpServerUtilityBase
        {
            private readonly string _root;
            public TempServer(string root) => _root = root;
            public override string MapPath(string path) => Path.Combine(_root, path.TrimStart('~', '/'));
        }

        private class TestControllerFactory : RoomMateControllerFactory
        {
            // (a System.Web HttpContext made outside hosting would, under Mono, replace the test's App.config with the web configuration)
            public IController Create(string controller, Type type) => GetControllerInstance(
                new RequestContext(new TestHttpContext(), new RouteData { Values = { ["controller"] = controller, ["action"] = "Index" } }), type);

            private class TestHttpContext : HttpContextBase { }
        }

        [Fact]
        public void StartCreatesTheDatabaseMovesTheOldXmlStorageIntoItAndBuildsEveryControllerThroughTheContainer()
        {
            // the single tenant's storage as an old version left it: XML collections of the first schema, before the database
            var appData = Directory.CreateDirectory(Path.Combine(_root, "App_Data")).FullName;
            File.WriteAllText(Path.Combine(appData, "LanguageCollection.xml"), "<LanguageCollection><Language><Id>1</Id><name>English</name><language_code>en-US</language_code></Language></LanguageCollection>");
            File.WriteAllText(Path.Combine(appData, "RawConfigurationCollection.xml"), "<RawConfigurationCollection><RawConfiguration><TimeZone>UTC</TimeZone></RawConfiguration></RawConfigurationCollection>");
            File.WriteAllText(Path.Combine(appData, "AppUserCollection.xml"), "<AppUserCollection><AppUser><Email>admin@company.example</Email><Password>x</Password></AppUser></AppUserCollection>");
            File.WriteAllText(Path.Combine(appData, "DisplayScreenCollection.xml"), "<DisplayScreenCollection><DisplayScreen type=\"RoomDisplayScreen\"><Id>1</Id><IsActive>true</IsActive><Style>Default</Style><RoomAtDisplay><Name>Board Room</Name><Address>boardroom@company.example</Address></RoomAtDisplay></DisplayScreen></DisplayScreenCollection>");
            Paths.Server = new TempServer(_root);
            AppDomain.CurrentDomain.SetData("DataDirectory", appData); // App.config: Data Source=|DataDirectory|storage.db

            BootStrapper.Instance.InitializeApplication();

            var tables = Query(appData, "SELECT name FROM sqlite_master WHERE type = 'table'");
            Assert.Subset(new HashSet<string>(tables), new HashSet<string> { "__EFMigrationsHistory", "Tenant", "AppUser", "DisplayScreen", "RoomAtDisplay", "RawConfiguration", "ConfirmedMeetings" });
            using (var context = new RoomMate.Web.Data.StorageContext("Data Source=" + Path.Combine(appData, "storage.db")))
                Assert.Equal(context.Database.GetMigrations(), Query(appData, "SELECT MigrationId FROM __EFMigrationsHistory ORDER BY MigrationId"));
            Assert.Equal(new[] { "admin@company.example" }, Query(appData, "SELECT Email FROM AppUser JOIN Tenant ON Tenant.Id = AppUser.TenantId WHERE Tenant.Name = ''"));
            Assert.Contains("Board Room", Query(appData, "SELECT NameInDataSource FROM RoomAtDisplay"));
            Assert.Empty(Directory.GetFiles(appData, "*.xml"));

            // the registered repository cache is HttpRuntime.Cache: under Mono, HttpRuntime touched outside hosting replaces the test's App.config
            Tallerel.InversionOfControl.ObjectFactory.Initialize(x => x.For<RoomMate.Web.Data.Caching.IRepositoryCache>().Use<RoomMate.Web.Data.Caching.NoOpRepositoryCache>());
            var controllerTypes = typeof(BootStrapper).Assembly.GetTypes().Where(x => typeof(IController).IsAssignableFrom(x) && !x.IsAbstract).ToList();
            Assert.Contains(typeof(DisplayController), controllerTypes);
            Assert.All(controllerTypes, type => Assert.IsType(type, DependencyResolver.Current.GetService(type)));
            // the tenant moved in from the XML storage has its administrator: the factory does not send it to Setup
            Assert.IsType<DisplayController>(new TestControllerFactory().Create("Display", typeof(DisplayController)));
            Assert.NotNull(RouteTable.Routes["Default"]);
            Assert.Equal("42", System.Configuration.ConfigurationManager.AppSettings["Tests.Number"]); // the test's configuration stays for the tests after it
        }

        private static List<string> Query(string appData, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(appData, "storage.db")))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                var result = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        result.Add(reader.GetString(0));
                return result;
            }
        }
    }
}
