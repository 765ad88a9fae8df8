using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.EntityFrameworkCore;
using RoomMate.Web;
using SyreTor.Controllers;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>The application's own start, in-process (TestSite).</summary>
    public class StartTests
    {
        /// <summary>
        /// Exposes the application factory's protected GetControllerInstance, so the test can call
        /// it with a request context it builds itself.
        /// </summary>
        private class TestControllerFactory : RoomMateControllerFactory
        {
            // (a System.Web HttpContext made outside hosting would, under Mono, replace the test's App.config with the web configuration)
            public IController Create(string controller, Type type) => GetControllerInstance(
                new RequestContext(new TestHttpContext(), new RouteData { Values = { ["controller"] = controller, ["action"] = "Index" } }), type);

            /// <summary>
            /// Overrides nothing, so every HttpContextBase member the factory reads throws
            /// NotImplementedException.
            /// </summary>
            private class TestHttpContext : HttpContextBase { }
        }

        [Fact]
        public void StartCreatesTheDatabaseMovesTheOldXmlStorageIntoItAndBuildsEveryControllerThroughTheContainer()
        {
            // TestSite: the single tenant's storage as an old version left it (XML collections of the first schema, before the database)
            TestSite.Start();
            var appData = TestSite.AppData;

            var tables = TestSite.Query("SELECT name FROM sqlite_master WHERE type = 'table'");
            // Subset rather than Equal, so tables added later do not fail the test.
            Assert.Subset(new HashSet<string>(tables), new HashSet<string> { "__EFMigrationsHistory", "Tenant", "AppUser", "DisplayScreen", "RoomAtDisplay", "RawConfiguration", "ConfirmedMeetings" });
            using (var context = new RoomMate.Web.Data.StorageContext("Data Source=" + Path.Combine(appData, "storage.db")))
                Assert.Equal(context.Database.GetMigrations(), TestSite.Query("SELECT MigrationId FROM __EFMigrationsHistory ORDER BY MigrationId"));
            Assert.Equal(new[] { "admin@company.example" }, TestSite.Query("SELECT Email FROM AppUser JOIN Tenant ON Tenant.Id = AppUser.TenantId WHERE Tenant.Name = ''"));
            Assert.Contains("Board Room", TestSite.Query("SELECT NameInDataSource FROM RoomAtDisplay"));
            // Once the move is done, no *.xml file of the old storage remains in App_Data.
            Assert.Empty(Directory.GetFiles(appData, "*.xml"));

            var controllerTypes = typeof(BootStrapper).Assembly.GetTypes().Where(x => typeof(IController).IsAssignableFrom(x) && !x.IsAbstract).ToList();
            Assert.Contains(typeof(DisplayController), controllerTypes);
            // Every concrete controller in the web assembly must resolve through the container to
            // exactly its own type.
            Assert.All(controllerTypes, type => Assert.IsType(type, DependencyResolver.Current.GetService(type)));
            // the tenant moved in from the XML storage has its administrator: the factory does not send it to Setup
            Assert.IsType<DisplayController>(new TestControllerFactory().Create("Display", typeof(DisplayController)));
            Assert.NotNull(RouteTable.Routes["Default"]);
            // Checked last, so it covers everything the start and the factory touched before it.
            Assert.Equal("42", System.Configuration.ConfigurationManager.AppSettings["Tests.Number"]); // the test's configuration stays for the tests after it
        }

    }
}
