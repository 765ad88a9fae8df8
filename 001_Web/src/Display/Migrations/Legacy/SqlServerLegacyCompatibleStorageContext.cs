/*
 * SQL Server variant of LegacyCompatibleStorageContext. It connects with the base class's
 * connection string, retries transient failures, and gives the confirmed meeting id a bounded
 * varchar column with an index.
 */
namespace Display.Migrations.Legacy
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;

    internal class SqlServerLegacyCompatibleStorageContext : LegacyCompatibleStorageContext
    {

        public SqlServerLegacyCompatibleStorageContext(string connectionString)
            : base(connectionString) { }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlServer(this._connectionString, x => x.EnableRetryOnFailure());
        }

        protected override void ConfigureConfirmedMeetingEntity(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ConfirmedMeetingEntity>(x =>
            {
                // A bounded varchar, unlike nvarchar(max), can serve as an index key in SQL
                // Server.
                x.Property(e => e.MeetingId).HasColumnType("varchar(512)");
                x.HasIndex(e => e.MeetingId);
            });
        }
    }
}
