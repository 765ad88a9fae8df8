/*
 * Brings a StorageContext database up to date, either only as far as the first migration or
 * through every pending one.
 */
namespace RoomMate.Web.Data
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using System.Linq;

    public static class StorageContextExtensions
    {
        public static bool ApplyInitialMigrations(this StorageContext context)
        {
            var applied = context.Database
                .GetMigrations()
                .ToList();

            var pending = context.Database
                .GetPendingMigrations()
                .ToList();

            // GetMigrations lists every migration the context knows, applied or not, so this is
            // the first migration overall. An empty list throws here.
            var initialMigration = applied[0];
            var firstPendingMigration = pending.FirstOrDefault();

            // Only true when nothing is applied yet; the database then migrates to the first
            // migration alone.
            if (initialMigration == firstPendingMigration)
            {
                context.GetService<Microsoft.EntityFrameworkCore.Migrations.IMigrator>()
                    .Migrate(firstPendingMigration);

                return true;
            }

            return false;
        }

        public static void ApplyPendingMigrations(this StorageContext context)
        {
            context.Database.Migrate();
        }
    }
}
