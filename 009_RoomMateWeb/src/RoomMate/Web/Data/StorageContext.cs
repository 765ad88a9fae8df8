/*
 * Maps the application's entities onto an Entity Framework Core model and chooses a Sqlite or SQL
 * Server connection for it. StorageContext sets the table names, required columns, composite keys
 * and relationships. It leaves the ConfirmedMeeting index to a virtual hook that runs at the end
 * of OnModelCreating, so the SQL Server subclass can change the column type first. Options reach
 * the base DbContext from a connection string, from caller-built options, or from
 * StorageContextHelper when no argument is given. The helper reads App_Data/DeploymentSettings.xml
 * from the current directory for the SQL Server connection string and uses a fixed Sqlite
 * connection string for every other provider.
 */
namespace RoomMate.Web.Data
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Design;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using RoomMate.Web.Models.Entities;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using Tallerel.Data;
    using SyreTor;
    using Tallerel.Serialization;


    public  class StorageContext : DbContext
    {
        /// <summary>
        /// Takes no arguments, so tooling can create the context on its own. The options come from
        /// StorageContextHelper with the Sqlite provider, which means
        /// Constants.DefaultDatabaseConnectionString, not anything in the settings file.
        /// </summary>
        public StorageContext() : base(StorageContextHelper.CreateDesignTimeOptions(DatabaseProvider.Sqlite))
        {
        }

        /// <summary>
        /// Sqlite options are built from the given string, with foreign-key checking added by
        /// CreateSqliteOptions.
        /// </summary>
        public StorageContext(string connectionString) : base(CreateSqliteOptions(connectionString))
        {
        }

        /// <summary>
        /// The provider and connection named in these options are used unchanged, and no
        /// foreign-key setting is added here.
        /// </summary>
        public StorageContext(DbContextOptions<StorageContext> options) : base(options)
        {
        }

        public DbSet<TenantEntity> Tenants { get; set; }

        public DbSet<AppUserEntity> AppUsers { get; set; }

        public DbSet<DisplayScreenEntity> DisplayScreens { get; set; }

        public DbSet<RoomDefectOptionEntity> RoomDefectOptions { get; set; }

        public DbSet<TagEntity> Tags { get; set; }

        public DbSet<IncludedRoomEntity> IncludedRooms { get; set; }

        public DbSet<IncludedRoomConfigurationEntity> IncludedRoomConfigurations { get; set; }

        public DbSet<ActivationCodeEntity> ActivationCodes { get; set; }

        public DbSet<DefectOptionEntity> DefectOptions { get; set; }

        public DbSet<FeatureToggleEntity> FeatureToggles { get; set; }

        public DbSet<TenantApplicationMessageEntity> TenantApplicationMessages { get; set; }

        public DbSet<RoomAtDisplayEntity> RoomAtDisplays { get; set; }

        public DbSet<RawConfigurationEntity> RawConfigurations { get; set; }

        public DbSet<RoomAnalyticsCollectorStateEntity> RoomAnalyticsCollectorStates { get; set; }

        public DbSet<RoomAppointmentRecordEntity> RoomAppointmentRecords { get; set; }

        public DbSet<ScreenInteractivityRecordEntity> ScreenInteractivityRecords { get; set; }

        public DbSet<ConfirmedMeetingEntity> ConfirmedMeetings { get; set; }

        /// <summary>
        /// The string goes through SqliteConnectionStringBuilder, so its existing keys are kept and
        /// Foreign Keys=True is added. Microsoft.Data.Sqlite then turns foreign-key checking on for
        /// each connection it opens.
        /// </summary>
        private static DbContextOptions<StorageContext> CreateSqliteOptions(string connectionString) =>
            new DbContextOptionsBuilder<StorageContext>()
                .UseSqlite(new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(connectionString) { ForeignKeys = true }.ToString()) // Debian's libsqlite3 leaves ON DELETE CASCADE off
                .Options;

        /// <summary>
        /// Each entity gets an explicit table name, so tables do not follow the DbSet property
        /// names, for example Tenants maps to Tenant. Each IsRequired makes its column NOT NULL,
        /// and saving a null there fails.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Activation Code
            modelBuilder.Entity<ActivationCodeEntity>()
                .ToTable("ActivationCode");

            modelBuilder.Entity<ActivationCodeEntity>()
                .Property(x => x.Value)
                .IsRequired();

            // AppUser
            modelBuilder.Entity<AppUserEntity>()
                .ToTable("AppUser");

            modelBuilder.Entity<AppUserEntity>()
                .Property(x => x.Email)
                .IsRequired();

            modelBuilder.Entity<AppUserEntity>()
                .Property(x => x.Password)
                .IsRequired();

            // Confirmed Meeting
            modelBuilder.Entity<ConfirmedMeetingEntity>()
                .ToTable("ConfirmedMeetings");

            modelBuilder.Entity<ConfirmedMeetingEntity>()
                .Property(x => x.MeetingId)
                .IsRequired();

            modelBuilder.Entity<ConfirmedMeetingEntity>()
                .Property(x => x.MeetingConfirmationTime)
                .IsRequired();

            // DefectOption
            modelBuilder.Entity<DefectOptionEntity>()
                .ToTable("DefectOption");

            modelBuilder.Entity<DefectOptionEntity>()
                .Property(x => x.Name)
                .IsRequired();

            modelBuilder.Entity<DefectOptionEntity>()
                .Property(x => x.DisplayName)
                .IsRequired();

            modelBuilder.Entity<DefectOptionEntity>()
                .Property(x => x.Email)
                .IsRequired();

            // Raw Configuration
            modelBuilder.Entity<RawConfigurationEntity>()
                .ToTable("RawConfiguration");

            modelBuilder.Entity<RawConfigurationEntity>()
                .Property(x => x.Key)
                .IsRequired();

            // RoomAnalyticsCollectorState
            modelBuilder.Entity<RoomAnalyticsCollectorStateEntity>()
                .ToTable("RoomAnalyticsCollectorState");

            modelBuilder.Entity<RoomAnalyticsCollectorStateEntity>()
                .Property(x => x.LastRunAt)
                .IsRequired();

            // TenantId and RoomAtDisplayId together form the key, so there is at most one
            // collector state row per tenant and room, and a second insert for the same pair
            // fails.
            modelBuilder.Entity<RoomAnalyticsCollectorStateEntity>()
                .HasKey(x => new { x.TenantId, x.RoomAtDisplayId });

            // Room Appointment Record
            modelBuilder.Entity<RoomAppointmentRecordEntity>()
                .ToTable("RoomAppointmentRecord");

            modelBuilder.Entity<RoomAppointmentRecordEntity>()
                .Property(x => x.AppointmentId)
                .IsRequired();

            modelBuilder.Entity<RoomAppointmentRecordEntity>()
                .Property(x => x.AppointmentStart)
                .IsRequired();

            modelBuilder.Entity<RoomAppointmentRecordEntity>()
                .Property(x => x.AppointmentEnd)
                .IsRequired();

            // Room At Display
            modelBuilder.Entity<RoomAtDisplayEntity>()
                .ToTable("RoomAtDisplay");

            modelBuilder.Entity<RoomAtDisplayEntity>()
                .Property(x => x.Type)
                .IsRequired();

            // Room Defect Options
            modelBuilder.Entity<RoomDefectOptionEntity>()
                .ToTable("RoomDefectOption");

            // With this composite key, a given defect option can be linked to a given display
            // screen only once.
            modelBuilder.Entity<RoomDefectOptionEntity>()
                .HasKey(x => new { x.DisplayScreenId, x.DefectOptionId });

            // The foreign key is the pair DefectOptionId and DefectOptionExternalId, matched
            // against Id and ExternalId on DefectOptionEntity. HasPrincipalKey makes that pair an
            // alternate key on DefectOptionEntity, so a link is valid only while both values match
            // the same defect option.
            modelBuilder.Entity<RoomDefectOptionEntity>()
                .HasOne(x => x.DefectOption)
                .WithMany(x => x.RoomDefectOptions)
                .HasForeignKey(x => new { x.DefectOptionId, x.DefectOptionExternalId })
                .HasPrincipalKey(x => new { x.Id, x.ExternalId });

            // Screen Interactivity Record
            modelBuilder.Entity<ScreenInteractivityRecordEntity>()
                .ToTable("ScreenInteractivityRecord");

            modelBuilder.Entity<ScreenInteractivityRecordEntity>()
                .Property(x => x.RecordedAt)
                .IsRequired();

            modelBuilder.Entity<ScreenInteractivityRecordEntity>()
                .Property(x => x.CommandType)
                .IsRequired();

            modelBuilder.Entity<ScreenInteractivityRecordEntity>()
                .Property(x => x.AppointmentId)
                .IsRequired();

            modelBuilder.Entity<ScreenInteractivityRecordEntity>()
                .Property(x => x.RoomAddress)
                .IsRequired();

            // Tenant
            modelBuilder.Entity<TenantEntity>()
                .ToTable("Tenant");

            modelBuilder.Entity<TenantEntity>()
                .Property(x => x.Name)
                .IsRequired();

            // This unique index means two tenants cannot share a name, and adding a duplicate
            // fails when saved.
            modelBuilder.Entity<TenantEntity>()
                .HasIndex(x => x.Name)
                .IsUnique();

            // Tag
            modelBuilder.Entity<TagEntity>()
                .ToTable("Tag");

            modelBuilder.Entity<TagEntity>()
                .Property(x => x.Origin)
                .IsRequired();

            modelBuilder.Entity<TagEntity>()
                .Property(x => x.Name)
                .IsRequired();

            // Tenant Application Message
            modelBuilder.Entity<TenantApplicationMessageEntity>()
                .ToTable("TenantApplicationMessage");

            modelBuilder.Entity<TenantApplicationMessageEntity>()
                .Property(x => x.Text)
                .IsRequired();

            // Included Room
            modelBuilder.Entity<IncludedRoomEntity>()
                .ToTable("IncludedRoom");

            // The key order, DisplayScreenId then RoomAtDisplayId, is the order the
            // IncludedRoomConfiguration foreign key below must follow.
            modelBuilder.Entity<IncludedRoomEntity>()
                .HasKey(x => new { x.DisplayScreenId, x.RoomAtDisplayId });

            // Included Room Configuration
            modelBuilder.Entity<IncludedRoomConfigurationEntity>()
                .ToTable("IncludedRoomConfiguration");

            modelBuilder.Entity<IncludedRoomConfigurationEntity>()
                .Property(x => x.Key)
                .IsRequired();

            // The two foreign key properties pair with the IncludedRoom key columns in order.
            // Swapping them would match each value against the wrong key column.
            modelBuilder.Entity<IncludedRoomConfigurationEntity>()
                .HasOne(x => x.IncludedRoom)
                .WithMany(x => x.IncludedRoomConfigurations)
                .HasForeignKey(x => new { x.IncludedRoomDisplayScreenId, x.IncludedRoomRoomAtDisplayId });

            // Feature Toggle
            modelBuilder.Entity<FeatureToggleEntity>()
                .ToTable("FeatureToggle");

            modelBuilder.Entity<FeatureToggleEntity>()
                .Property(x => x.Name)
                .IsRequired();

            // Display Screens
            modelBuilder.Entity<DisplayScreenEntity>()
                .ToTable("DisplayScreen");

            modelBuilder.Entity<DisplayScreenEntity>()
                .Property(x => x.ExternalId)
                .IsRequired();

            modelBuilder.Entity<DisplayScreenEntity>()
                .Property(x => x.Type)
                .IsRequired();

            modelBuilder.Entity<DisplayScreenEntity>()
                .Property(x => x.Name)
                .IsRequired();


            // Runs last, so an override sees ToTable and IsRequired already applied to
            // ConfirmedMeetingEntity and only has to deal with the MeetingId column and its index.
            ConfigureConfirmedMeetingEntity(modelBuilder);
        }

        /// <summary>
        /// The base version only adds a unique index on MeetingId, so each meeting id can be stored
        /// once. Overrides that replace it must declare the index again themselves.
        /// </summary>
        protected virtual void ConfigureConfirmedMeetingEntity(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ConfirmedMeetingEntity>(x =>
            {
                x.HasIndex(e => e.MeetingId)
                    .IsUnique();
            });
        }
    }


    /// <summary>
    /// Uses the same model as StorageContext, but on SQL Server. Only the options and the MeetingId
    /// column type differ.
    /// </summary>
    public class SqlServerStorageContext : StorageContext
    {
        /// <summary>
        /// Design-time options come from StorageContextHelper with SqlServer. That path needs a
        /// DatabaseConnectionString entry in the settings file and throws when the entry is absent.
        /// </summary>
        public SqlServerStorageContext() : base(StorageContextHelper.CreateDesignTimeOptions(DatabaseProvider.SqlServer))
        {
        }

        /// <summary>
        /// The options are typed for StorageContext, so this passes through the base constructor
        /// that takes DbContextOptions&lt;StorageContext&gt;.
        /// </summary>
        public SqlServerStorageContext(string connectionString) : base(CreateSqlServerOptions(connectionString))
        {
        }

        private static DbContextOptions<StorageContext> CreateSqlServerOptions(string connectionString) =>
            new DbContextOptionsBuilder<StorageContext>()
                .UseSqlServer(connectionString, x =>
                {
                    // EF retries commands that fail with transient SQL Server errors. With this
                    // on, transactions started by the caller have to run inside an execution
                    // strategy.
                    x.EnableRetryOnFailure();
                })
                .Options;

        /// <summary>
        /// EF maps an unbounded string to nvarchar(max) on SQL Server, and that type cannot be an
        /// index key column. So MeetingId is narrowed to varchar(512) before its unique index is
        /// declared.
        /// </summary>
        protected override void ConfigureConfirmedMeetingEntity(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ConfirmedMeetingEntity>(x =>
            {
                x.Property(e => e.MeetingId)
                    .HasColumnType("varchar(512)");
                x.HasIndex(e => e.MeetingId)
                    .IsUnique();
            });
        }
    }

    internal static class StorageContextHelper
    {
        /// <summary>
        /// GetSettings runs for every provider, but only the SqlServer path uses its result. Any
        /// other provider returns Sqlite options at once.
        /// </summary>
        public static DbContextOptions<StorageContext> CreateDesignTimeOptions(DatabaseProvider provider)
        {
            var options = new DbContextOptionsBuilder<StorageContext>();
            var settings = GetSettings();

            if (provider != DatabaseProvider.SqlServer)
            {
                return options
                    .UseSqlite(Constants.DefaultDatabaseConnectionString)
                    .Options;
            }

            // TryGetValue leaves connectionString null when the key is absent, including when the
            // file is missing and the dictionary is empty. That case is turned into the exception
            // below.
            settings.TryGetValue("DatabaseConnectionString", out var connectionString);

            if (connectionString is null)
            {
                throw new InvalidOperationException("Missing 'DatabaseConnectionString' from DeploymentSettings.xml.");
            }

            return options
                .UseSqlServer(connectionString)
                .Options;
        }

        /// <summary>
        /// Returns one name-to-value entry per child element of the document's root. A missing file
        /// gives an empty dictionary rather than an error.
        /// </summary>
        private static Dictionary<string, string> GetSettings()
        {
            var path = Path.Combine(Environment.CurrentDirectory, "App_Data", "DeploymentSettings.xml");
            var settings = new Dictionary<string, string>();

            if (!File.Exists(path))
            {
                return settings;
            }

            using (var reader = new StreamReader(File.OpenRead(path)))
            {
                using (var xmlReader = XmlReader.Create(reader, Serializer.DefaultXmlReaderSettings))
                {
                    foreach (var e in XDocument.Load(xmlReader).Root.Elements())
                    {
                        // Each child element needs both a name and a value attribute, or the
                        // .Value access throws. A repeated name makes Dictionary.Add throw.
                        settings.Add(e.Attribute("name").Value, e.Attribute("value").Value);
                    }

                    return settings;
                }
            }
        }
    }
}
