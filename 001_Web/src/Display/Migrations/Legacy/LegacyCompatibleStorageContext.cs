/*
 * Entity Framework context for the legacy-compatible schema, opened on SQLite with the given
 * connection string. Tenants is its only set; the other tables join the model through the tenant's
 * navigations and the rules in OnModelCreating. Those rules make tenant names unique, define
 * composite keys for the join and collector-state tables and composite foreign keys for defect
 * option links and included-room settings, then call the overridable ConfirmedMeeting
 * configuration. A subclass can override both the provider and that last step.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Display.Migrations.Legacy
{
    internal class LegacyCompatibleStorageContext : DbContext
    {
        protected readonly string _connectionString;

        public LegacyCompatibleStorageContext(string connectionString)
        {
            // A null connection string is rejected at construction rather than later, when
            // OnConfiguring first hands it to the provider.
            if (connectionString == null) throw new ArgumentNullException(nameof(connectionString));
            _connectionString = connectionString;
        }

        #region Implementation of DbContext

        public DbSet<TenantEntity> Tenants { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A second tenant with the same Name fails on save, so a tenant can be added only
            // once.
            modelBuilder.Entity<TenantEntity>().HasIndex(x => x.Name).IsUnique();

            modelBuilder.Entity<RoomDefectOptionEntity>().HasKey(x => new
            {
                DisplayScreenId = x.DisplayScreenId,
                DefectOptionId = x.DefectOptionId
            });

            // The foreign key pairs DefectOptionId with DefectOptionExternalId and targets
            // DefectOption's (Id, ExternalId), so a link must agree with both ids of one option.
            modelBuilder.Entity<RoomDefectOptionEntity>()
                        .HasOne(x => x.DefectOption)
                        .WithMany(x => x.RoomDefectOptions)
                        .HasForeignKey(x => new {DefectOptionId = x.DefectOptionId, DefectOptionExternalId = x.DefectOptionExternalId})
                        .HasPrincipalKey(x => new {Id = x.Id, ExternalId = x.ExternalId});

            modelBuilder.Entity<IncludedRoomEntity>().HasKey(x => new
            {
                DisplayScreenId = x.DisplayScreenId,
                RoomAtDisplayId = x.RoomAtDisplayId
            });

            // Allows at most one collector state per tenant and room pair.
            modelBuilder.Entity<RoomAnalyticsCollectorStateEntity>().HasKey(x => new
            {
                TenantId = x.TenantId,
                RoomAtDisplayId = x.RoomAtDisplayId
            });

            // Settings reference their included room through the same two columns that make up
            // IncludedRoomEntity's key.
            modelBuilder.Entity<IncludedRoomConfigurationEntity>()
                        .HasOne(x => x.IncludedRoom)
                        .WithMany(x => x.IncludedRoomConfigurations)
                        .HasForeignKey(x => new {IncludedRoomDisplayScreenId = x.IncludedRoomDisplayScreenId, IncludedRoomRoomAtDisplayId = x.IncludedRoomRoomAtDisplayId});

            ConfigureConfirmedMeetingEntity(modelBuilder);
        }
        #endregion

        /// <summary>
        /// Virtual so a provider-specific subclass can set up the MeetingId index its own way; here
        /// the index is not unique, so repeated meeting ids are allowed.
        /// </summary>
        protected virtual void ConfigureConfirmedMeetingEntity(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ConfirmedMeetingEntity>(x =>
            {
                x.HasIndex(e => e.MeetingId);
            });
        }
    }
}
