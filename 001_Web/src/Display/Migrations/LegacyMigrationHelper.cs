/*
 * Moves one tenant from file storage into a database. Migrate runs the file Migrator with
 * transactions, loads the legacy data and writes it through the legacy-compatible repository. It
 * then zips the XML files and the ConfirmedMeetings and Analytics directories into a timestamped
 * archive inside the tenant directory and deletes the originals, keeping DeploymentSettings.xml.
 * IsLegacy tells whether a directory still holds file-based user and configuration data.
 */
using System;
using System.IO;
using System.Linq;
using System.Transactions;
using Tallerel.Data;
using Tallerel.IO;
using RoomMate.Web.Migration;
using LegacyData = Display.Migrations.Legacy.LegacyData;
using LegacyCompatibleDatabaseRepository = Display.Migrations.Legacy.LegacyCompatibleDatabaseRepository;

namespace Display.Migrations
{
    public static class LegacyMigrationHelper
    {
        public static void Migrate(DirectoryPath tenantDirectory, DatabaseProvider provider, string connectionString)
        {
            if (tenantDirectory == null) throw new ArgumentNullException(nameof(tenantDirectory));
            if (connectionString == null) throw new ArgumentNullException(nameof(connectionString));

            new Migrator(tenantDirectory) {UseTransactions = true}.Migrate();

            var data = LegacyData.Load(tenantDirectory);

            // SQLite gets the base context and any other provider gets the SQL Server subclass;
            // the cast gives both branches of the conditional the same type.
            using (var repository = new LegacyCompatibleDatabaseRepository(provider == DatabaseProvider.Sqlite ? new Legacy.LegacyCompatibleStorageContext(connectionString) : (Legacy.LegacyCompatibleStorageContext) new Legacy.SqlServerLegacyCompatibleStorageContext(connectionString)))
            {
                repository.AddTenantLegacyData(data);
            }

            // Both directory paths go into the archive list whether or not they exist; the deletes
            // below check Exists first.
            var confirmedMeetings = tenantDirectory.Combine("ConfirmedMeetings");
            var analytics = tenantDirectory.Combine("Analytics");
            var files = new System.Collections.Generic.List<string>(tenantDirectory.GetFiles("*.xml*").Select(x => x.Path)) { confirmedMeetings.Path, analytics.Path };

            // The name carries the UTC time to the minute, so two runs within the same minute
            // produce the same archive name.
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd-HHmm");
            ZipFileHelper.CreateZip(
                tenantDirectory,
                Path.Combine(tenantDirectory, Path.GetFileName(tenantDirectory) + "-" + timestamp + ".zip"),
                files);

            if (confirmedMeetings.Exists)
                confirmedMeetings.Delete();
            if (analytics.Exists)
                analytics.Delete();
            // Deleting runs only after the save and the archive have finished, since an exception
            // from either leaves the method first. The *.xml* pattern also matches .xml.temp
            // files, and DeploymentSettings.xml is archived but kept.
            tenantDirectory.GetFiles("*.xml*").Where(x => x.FileName != "DeploymentSettings.xml").ToList().ForEach(file => file.Delete());
        }

        public static bool IsLegacy(DirectoryPath storagePath)
        {
            // Legacy means the user collection and the raw configuration collection both exist,
            // each as either the .xml file or its .xml.temp copy.
            return
                (storagePath.GetFile("AppUserCollection.xml").Exists || storagePath.GetFile("AppUserCollection.xml.temp").Exists) &&
                (storagePath.GetFile("RawConfigurationCollection.xml").Exists || storagePath.GetFile("RawConfigurationCollection.xml.temp").Exists);
        }
    }
}
