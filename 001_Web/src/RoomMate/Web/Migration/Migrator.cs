/*
 * Brings the XML storage in one folder up to the newest schema by running this assembly's
 * migration classes in version order. LastAppliedMigration reads the highest Version recorded in
 * the Migration collection. MigrateToLastVersion then runs every migration whose
 * MigrationAttribute version is higher, each in its own TransactionScope with a freshly built
 * storage provider, and records that migration's version once Up returns. Storage that already
 * held data gets a zip backup of its collection files before each migration. UseTransactions must
 * be set before Migrate, because every provider is built from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Transactions;
using Alphaleonis.Win32.Filesystem;
using Tallerel;
using Tallerel.IO;
using Tallerel.Persistence.Xml;
using RoomMate.Web.Helpers;

namespace RoomMate.Web.Migration
{
    public class Migrator
    {
        private readonly DirectoryPath _storagePath;
        /// <summary>
        /// Both properties read storage on every access.
        /// </summary>
        public bool MigrationRequired => LastAppliedMigration() != GetRequiredApplicationMigrationVersion();
        public bool IsNewInstallation => LastAppliedMigration() == 0;
        public bool UseTransactions { get; set; } 
        public Migrator(DirectoryPath storagePath)
        {
            if (storagePath == null) throw new ArgumentNullException("storagePath");
            _storagePath = storagePath;
        }

        public void Migrate()
        {
            MigrateToLastVersion();
        }

        public int LastAppliedMigration()
        {
            if (GetStorageTransformer().Exists("Migration"))
            {
                // Returns the highest recorded version, so versions do not need to be stored in
                // order.
                var versions = GetStorageTransformer().ReadCollection<MigrationData>("Migration").Select(data => data.Version).ToList();
                if (versions.Count > 0)
                    return versions.Max();
            }

            // Without Migration records, a RawConfiguration collection means migration 1 has run,
            // since migration 1 creates it; otherwise storage is empty and the result is 0.
            if (GetStorageTransformer().Exists("RawConfiguration"))
                return 1;

            return 0;
        }


        private XmlStorageTransformationProvider GetStorageTransformer()
        {
            // The AlphaFs provider can be given a kernel transaction; the plain provider gets
            // none.
            return UseTransactions
                ? new AlphaFsXmlStorageTransformationProvider(_storagePath)
                : new XmlStorageTransformationProvider(_storagePath);
        }
        private void MigrateToLastVersion()
        {
            int lastAppliedMigration = LastAppliedMigration();

            // A result of 0 or 1 means no Migration version is recorded yet; at 1 the version is
            // written so that migration 1 is not run again.
            if (lastAppliedMigration <= 1)
            {
                GetStorageTransformer().AddCollection<MigrationData>("Migration", Enumerable.Empty<MigrationData>());
                if (lastAppliedMigration == 1)
                    GetStorageTransformer().AddCollectionItem("Migration", new { Version = 1 });
            }

            // This is computed once before the loop, so on a fresh install every migration sees
            // ExistingStorage as false, including those that run after migration 1 has created
            // data.
            var context = new MigrationContext
            {
                ExistingStorage = lastAppliedMigration > 0
            };

            foreach (var type in GetMigrations(lastAppliedMigration))
            {
                // RequiresNew gives each migration its own transaction; if Up throws, Complete is
                // skipped, the exception leaves the loop, and later migrations do not run.
                using (var tx = new TransactionScope(TransactionScopeOption.RequiresNew))
                {
                    var storage = GetStorageTransformer();
                    if (storage is AlphaFsXmlStorageTransformationProvider alphafsStorage)
                    {
                        alphafsStorage.CurrentTransaction = new KernelTransaction(Transaction.Current);
                    }

                    var migration = (MigrationBase)Activator.CreateInstance(type);
                    // Backups are skipped on a fresh install; before migration 12 the backup file
                    // is Collections-Schema-Version-11.bak.
                    if(lastAppliedMigration > 0)
                        BackupCollectionFiles(migration.MigrationVersion - 1);

                    migration.Context = context;
                    migration.Storage = storage;

                    migration.Up();
                    // The version is written through the same provider as Up, inside the same
                    // scope.
                    storage.AddCollectionItem("Migration", new { Version = migration.MigrationVersion });

                    tx.Complete();
                }
            }
        }

        private void BackupCollectionFiles(int currentCollectionVersion)
        {
            // A backup failure is logged and swallowed, so the migration still runs.
            try
            {
                var archive = new Tallerel.IO.ZipFile();
                foreach (var file in _storagePath.GetFiles("*.xml"))
                    archive.AddFile(file);

                foreach (var file in _storagePath.GetFiles("*.xml.temp"))
                    archive.AddFile(file);

                FilePath backupFile = _storagePath.GetFile(string.Format(CollectionBackupFileFormat, currentCollectionVersion));
                archive.Save(backupFile);
            }
            catch (Exception x)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_1,"Failed to backup collection files in " + _storagePath.Path + " with schema version " + currentCollectionVersion, x);
            }
        }

        private static IEnumerable<Type> GetMigrations(int above)
        {
            // A migration type needs a non-inherited MigrationAttribute, must derive from
            // MigrationBase, and needs a public parameterless constructor for the CreateInstance
            // call and cast in MigrateToLastVersion.
            return Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.GetCustomAttributes(typeof (MigrationAttribute), false).Length != 0)
                .Select(t => new {Type = t, Migration = (MigrationAttribute) t.GetCustomAttributes(typeof (MigrationAttribute), false)[0]})
                .Where(t => t.Migration.Version > above)
                .OrderBy(t => t.Migration.Version)
                .Select(t => t.Type);
        }

        public static int GetRequiredApplicationMigrationVersion()
        {
            // Max throws InvalidOperationException when no type carries MigrationAttribute.
            return Assembly.GetExecutingAssembly().GetTypes()
                .SelectMany(t => t.GetCustomAttributes(typeof(MigrationAttribute), false))
                .Cast<MigrationAttribute>()
                .Max(a => a.Version);
        }

        private class MigrationData
        {
            public int Version { get; set; }
        }

        private class MigrationContext : IMigrationContext
        {
            public bool ExistingStorage { get; set; }
        }

        private const string CollectionBackupFileFormat = "Collections-Schema-Version-{0}.bak";
        public static void PurgeCollectionBackup(DirectoryPath directory)
        {
            // The * wildcard matches every schema version, so every backup in the folder is
            // deleted.
            foreach (FilePath file in directory.GetFiles(string.Format(CollectionBackupFileFormat, "*")))
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_0,"Deleting " + file.Path);
                file.Delete();
            }

        }
    }
}
