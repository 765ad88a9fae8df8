/*
 * Command-line entry that runs the file migrations for every tenant directory under a root folder.
 * The root is the current directory or the first argument, which is resolved against the current
 * directory when it is relative. Each subdirectory whose name starts with tenant_ is handled
 * separately, and a failure is printed without stopping the others.
 */
using RoomMate.Web.Migration;
using System;
using System.IO;

namespace Display.Migrations
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            var dir = Directory.GetCurrentDirectory();
            if (args != null && args.Length > 0)
            {
                var rawPath = args[0];

                if (Path.IsPathRooted(rawPath))
                    dir = rawPath;
                else
                    dir = Path.GetFullPath(Path.Combine(dir, rawPath));
            }

            foreach (var dirPath in Directory.GetDirectories(dir))
            {
                var directoryName = new DirectoryInfo(dirPath).Name;

                // The text after the prefix becomes the tenant label in the output; for example,
                // tenant_alpha is reported as alpha.
                if (directoryName.StartsWith("tenant_"))
                {
                    MigrateTenantFiles(directoryName.Substring("tenant_".Length), new Tallerel.IO.DirectoryPath(dirPath));
                }
            }
        }

        private static void MigrateTenantFiles(string tenant, Tallerel.IO.DirectoryPath tenantDirectoryPath)
        {
            try
            {
                var migration = new Migrator(tenantDirectoryPath) { UseTransactions = true };

                // Migrate runs only when the Migrator reports that migration is required;
                // otherwise the tenant is just reported as up to date.
                if (migration.MigrationRequired)
                {
                    Console.WriteLine($"{tenant}: Data migration required");

                    Console.WriteLine($"{tenant}: Applying migrations...");
                    migration.Migrate();
                    Console.WriteLine($"{tenant}: Data migration completed successfully.");
                }
                else
                {
                    Console.WriteLine($"{tenant}: Migration not required");
                }
            }
            catch (Exception ex)
            {
                // Catching every exception here lets the loop in Main go on to the next tenant
                // directory.
                Console.WriteLine("Migration of tenant: {0} failed! {1}", tenant, ex);
            }
        }
    }
}
