/*
 * Tests that migrate tenant folders of XML collections: through the migration console's entry
 * point, through Migrator with transactions, and from the legacy folder layout into a SQLite
 * database. Each test instance gets its own temporary root, which Dispose deletes. Folder writes
 * one "<Name>Collection.xml" file per collection, for example ("Language", ...) becomes
 * LanguageCollection.xml. Item reads back the child element at a given position of that file's
 * root element. RunConsole runs the console program on the root and returns what it printed.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Display.Migrations;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RoomMate.Web.Migration;
using Tallerel.Data;
using Tallerel.IO;
using Xunit;

namespace RoomMate.Tests
{
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps roots separate between test instances and test classes that run at the
        /// same time.
        /// </summary>
        private readonly DirectoryPath _root = new DirectoryPath(Path.Combine(Path.GetTempPath(), "MigrationTests-" + Guid.NewGuid()));

        public void Dispose() => _root.Delete();

        private DirectoryPath Folder(string name, params (string collection, string xml)[] collections)
        {
            var folder = _root.Combine(name);
            foreach (var (collection, xml) in collections)
                folder.GetFile(collection + "Collection.xml").WriteAllText(xml);
            return folder;
        }

        /// <summary>
        /// The index counts the root's child elements from zero; ElementAt throws if there are
        /// fewer.
        /// </summary>
        private static XElement Item(DirectoryPath folder, string collection, int index = 0) => XDocument.Load(folder.GetFile(collection + "Collection.xml").Path).Root.Elements().ElementAt(index);

        /// <summary>
        /// Console.Out is shared by the whole process, so the previous writer is put back in
        /// finally even when the program throws.
        /// </summary>
        private string RunConsole()
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            // The entry point is static, so the target is null; the string array is wrapped in an
            // object array because it is Main's single argument.
            try { typeof(LegacyMigrationHelper).Assembly.EntryPoint.Invoke(null, new object[] { new[] { _root.Path } }); }
            finally { Console.SetOut(previous); }
            return output.ToString();
        }

        [Fact]
        public void ConsoleMigratesTenantFolderOfFirstSchemaToNewestThenFindsNothingToDo()
        {
            // The folder is named tenant_acme, and the console reports it as "acme", without the
            // prefix.
            var tenant = Folder("tenant_acme", ("Language", TestSite.Languages), ("RawConfiguration", TestSite.Configuration), ("DisplayScreen", "<DisplayScreenCollection>" + TestSite.BoardRoomScreen + "</DisplayScreenCollection>"));

            Assert.Contains("acme: Data migration completed successfully.", RunConsole());

            // After the run, the last applied migration equals the version the application
            // requires.
            Assert.Equal(Migrator.GetRequiredApplicationMigrationVersion(), new Migrator(tenant).LastAppliedMigration());
            Assert.Equal("en-US", (string)Item(tenant, "Language").Element("LanguageCode"));
            // The language collection now has at least seven entries, and the seventh, at index 6,
            // is es-ES.
            Assert.Equal("es-ES", (string)Item(tenant, "Language", 6).Element("LanguageCode"));
            // The room's name is moved into a new RoomAtDisplay collection; the screen keeps only
            // RoomId 1 and loses its RoomAtDisplay element.
            Assert.Equal("Board Room", (string)Item(tenant, "RoomAtDisplay").Element("NameInDataSource"));
            var screen = Item(tenant, "DisplayScreen");
            Assert.Equal(new[] { "true", "1", "Black" }, new[] { "IsEnabled", "RoomId", "Style" }.Select(x => (string)screen.Element(x)));
            Assert.Null(screen.Element("RoomAtDisplay"));
            // The migration adds a second screen whose type attribute is MobileDisplayScreen.
            Assert.Equal("MobileDisplayScreen", (string)Item(tenant, "DisplayScreen", 1).Attribute("type"));
            Assert.Equal("Exchange", (string)Item(tenant, "RawConfiguration").Element("DataSource"));
            Assert.True(tenant.Combine("Design").Exists);

            // A second run on the migrated folder finds nothing to apply, so the migration can
            // safely run again.
            Assert.Contains("acme: Migration not required", RunConsole());
        }

        [Fact]
        public void FailingMigrationInTransactionLeavesCollectionsUnchanged()
        {
            // Migration 4 adds RoomId to the first screen, then fails on the second, which has no RoomAtDisplay
            var tenant = Folder("tenant_broken", ("Migration", "<MigrationCollection><Migration><Version>3</Version></Migration></MigrationCollection>"),
                ("Language", TestSite.Languages), ("RawConfiguration", TestSite.Configuration),
                ("DisplayScreen", "<DisplayScreenCollection>" + TestSite.BoardRoomScreen + "<DisplayScreen type=\"RoomDisplayScreen\"><Id>2</Id></DisplayScreen></DisplayScreenCollection>"));
            // All XML files are captured by name with their full text, so the check after the
            // failure covers every collection, not only DisplayScreen.
            var before = tenant.GetFiles("*.xml").ToDictionary(x => x.FileName, x => x.ReadAllText());

            // ThrowsAny accepts any exception type, because the test only needs the migration to
            // fail.
            Assert.ThrowsAny<Exception>(() => new Migrator(tenant) { UseTransactions = true }.Migrate());

            // The contents match the snapshot, so the change already made to the first screen was
            // rolled back.
            Assert.Equal(before, tenant.GetFiles("*.xml").ToDictionary(x => x.FileName, x => x.ReadAllText()));
        }

        [Fact]
        public void LegacyTenantFolderMovesIntoDatabase()
        {
            // The screen refers to defect option 7 through RoomDefectOptions, which must become a
            // foreign key in the database.
            var tenant = Folder("tenant_old", ("Language", TestSite.Languages), ("RawConfiguration", TestSite.Configuration),
                ("AppUser", TestSite.AppUsers),
                ("DefectOption", "<DefectOptionCollection><DefectOption><Id>7</Id><Name>Beamer</Name><DisplayName>Beamer</DisplayName><Email>fix@company.example</Email></DefectOption></DefectOptionCollection>"),
                ("DisplayScreen", "<DisplayScreenCollection>" + TestSite.BoardRoomScreen.Replace("<Style>", "<RoomDefectOptions><RoomDefectOption><DefectOptionId>7</DefectOptionId></RoomDefectOption></RoomDefectOptions><Style>") + "</DisplayScreenCollection>"));
            // The database file sits under the temporary root, so Dispose removes it too.
            var connectionString = "Data Source=" + _root.GetFile("legacy.db").Path;
            // The legacy context type is loaded by name from the migration assembly and built with
            // the connection string; EnsureCreated gives it an empty schema to migrate into.
            using (var context = (DbContext)Activator.CreateInstance(typeof(LegacyMigrationHelper).Assembly.GetType("Display.Migrations.Legacy.LegacyCompatibleStorageContext"), connectionString))
                context.Database.EnsureCreated();
            Assert.True(LegacyMigrationHelper.IsLegacy(tenant));
            // the screen's recorded interactions: a booking of a free room names no appointment
            tenant.Combine("Analytics", "Displays", "1").GetFile("2020-01-06-analytics-interactivity.xml").WriteAllText(
                "<Interactions><Interaction recordedAt=\"2020-01-06T09:00:00Z\" roomAddress=\"boardroom@company.example\" commandType=\"Book\" duration=\"30\" /></Interactions>");

            // This call moves the folder into the database, including the interaction file written
            // above.
            LegacyMigrationHelper.Migrate(tenant, DatabaseProvider.Sqlite, connectionString);

            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // The joins only return a row if the screen, its tenant, its room, the tenant's
                // defect option and the screen's link to that option were all written and agree on
                // their keys.
                command.CommandText = "SELECT t.Name, r.NameInDataSource, d.Name, o.DefectOptionExternalId FROM DisplayScreen s JOIN Tenant t ON t.Id = s.TenantId JOIN RoomAtDisplay r ON r.Id = s.RoomAtDisplayId JOIN DefectOption d ON d.TenantId = t.Id JOIN RoomDefectOption o ON o.DisplayScreenId = s.Id AND o.DefectOptionId = d.Id WHERE s.Type = 'RoomDisplayScreen'";
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // The tenant's name drops the tenant_ prefix, and the external id comes back
                    // as 7L because SQLite returns integers as 64-bit values.
                    Assert.Equal(new object[] { "old", "Board Room", "Beamer", 7L }, new[] { reader[0], reader[1], reader[2], reader[3] });
                }
            }
            Assert.False(LegacyMigrationHelper.IsLegacy(tenant));
            // Afterwards the folder is no longer legacy and holds exactly one zip backup named
            // after it.
            Assert.Single(tenant.GetFiles("tenant_old-*.zip"));
        }
    }
}
