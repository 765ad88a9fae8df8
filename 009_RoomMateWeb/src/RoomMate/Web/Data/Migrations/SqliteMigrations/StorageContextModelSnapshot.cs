/*
 * Describes the database model of StorageContext for the SQLite migrations as Entity Framework
 * Core last recorded it: each entity's columns, keys, indexes and table name, and then each
 * relationship with its delete rule. When a new migration is added, EF Core compares the current
 * model with this one to work out the schema changes. BuildModel works in two passes: the first
 * group of Entity calls declares columns and keys, and the second adds foreign keys between the
 * entities already declared. Apart from Tenant itself, ActivationCode and
 * TenantApplicationMessage, every entity hangs off a tenant, directly or through a room or screen,
 * by cascading deletes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using RoomMate.Web;

namespace RoomMate.Web.Data.Migrations.SqliteMigrations
{
    [DbContext(typeof(StorageContext))]
    partial class StorageContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entity types are named by strings rather than CLR types, so the snapshot describes the
        /// schema apart from how the entity classes currently look.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which EF Core build produced the snapshot; this annotation is informational
            // and adds no table or column.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            // A standalone table with no TenantId and no relationship below. ValueGeneratedOnAdd
            // lets the database assign Id on insert, and IsRequired makes Value NOT NULL.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.ActivationCodeEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("ActivationCode");
                });

            // Email and Password are NOT NULL, while LanguageCode may be NULL. Only TenantId is
            // indexed, for the tenant foreign key declared below, so this schema does not itself
            // keep email addresses unique.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.AppUserEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Email")
                        .IsRequired();

                    b.Property<string>("LanguageCode");

                    b.Property<string>("Password")
                        .IsRequired();

                    b.Property<bool>("ShowHelp");

                    b.Property<int>("TenantId");

                    b.HasKey("Id");

                    b.HasIndex("TenantId");

                    b.ToTable("AppUser");
                });

            // The unique index on MeetingId spans the whole table, not one tenant. Once any tenant
            // has a row with meeting id "abc", inserting a second "abc" row fails, even for
            // another tenant.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.ConfirmedMeetingEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTimeOffset>("MeetingConfirmationTime");

                    b.Property<string>("MeetingId")
                        .IsRequired();

                    b.Property<int>("TenantId");

                    b.HasKey("Id");

                    b.HasIndex("MeetingId")
                        .IsUnique();

                    b.HasIndex("TenantId");

                    b.ToTable("ConfirmedMeetings");
                });

            // Besides its own columns, the pair (Id, ExternalId) becomes the alternate key that
            // RoomDefectOption points at, through HasPrincipalKey in the relationships below.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.DefectOptionEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("AllowCommentAtScreen");

                    b.Property<string>("ConfirmationText");

                    b.Property<string>("DisplayName")
                        .IsRequired();

                    b.Property<string>("Email")
                        .IsRequired();

                    b.Property<int>("ExternalId");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("TenantId");

                    b.HasKey("Id");

                    b.HasIndex("TenantId");

                    b.ToTable("DefectOption");
                });

            // Per-screen display settings. The bool? and int? columns accept NULL, while plain
            // bool and int columns such as IsActive, FrameColorIntensity and PagingInterval always
            // hold a value. Name and Type are the only required strings.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.DisplayScreenEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AlternativeMeetingOwner");

                    b.Property<string>("AlternativeMeetingTitle");

                    b.Property<string>("BackgroundColor");

                    b.Property<string>("BackgroundImage");

                    b.Property<string>("BackgroundImageFit");

                    b.Property<bool?>("BookingEnabled");

                    b.Property<int?>("ConfirmationDeadlineLimit");

                    b.Property<bool?>("ConfirmationEnabled");

                    b.Property<int?>("ConfirmationInAdvanceLimit");

                    b.Property<string>("CustomStyle");

                    b.Property<string>("DateFormat");

                    b.Property<bool>("EnableFrameColor");

                    b.Property<int>("ExternalId");

                    b.Property<string>("FontColor");

                    b.Property<int>("FrameColorIntensity");

                    b.Property<int?>("FutureTime");

                    b.Property<bool>("HasSentIdleMail");

                    b.Property<bool>("IsActive");

                    b.Property<bool?>("IsEnabled");

                    b.Property<int>("LanguageId");

                    // DateTimeOffset columns such as this one keep the UTC offset together with
                    // the time.
                    b.Property<DateTimeOffset>("LastModifiedTime");

                    b.Property<string>("Logo");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("PagingInterval");

                    b.Property<bool?>("PinCodeRequired");

                    b.Property<bool?>("ReschedulingEnabled");

                    // Nullable, so a screen can exist without a room. It is the foreign key of the
                    // optional RoomAtDisplay link declared below, which has no cascade.
                    b.Property<int?>("RoomAtDisplayId");

                    b.Property<bool?>("ShowMeetinglistButton");

                    b.Property<bool?>("ShowPastMeetings");

                    b.Property<bool?>("ShowRoomImage");

                    b.Property<string>("SleepEnd");

                    b.Property<string>("SleepStart");

                    b.Property<string>("Style");

                    b.Property<int>("TenantId");

                    b.Property<string>("TimeFormat");

                    b.Property<string>("TimeZoneId");

                    b.Property<string>("Title");

                    b.Property<string>("Type")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("RoomAtDisplayId");

                    b.HasIndex("TenantId");

                    b.ToTable("DisplayScreen");
                });

            // Per-tenant named flags. Only TenantId is indexed, so nothing here prevents a tenant
            // from having two rows with the same Name.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.FeatureToggleEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("FeatureEnabled");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("TenantId");

                    b.HasKey("Id");

                    b.HasIndex("TenantId");

                    b.ToTable("FeatureToggle");
                });

            // Key/value settings attached to one included room. Key is required and Value may be
            // NULL. The composite index mirrors the two-column foreign key to IncludedRoom's
            // composite primary key.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.IncludedRoomConfigurationEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("IncludedRoomDisplayScreenId");

                    b.Property<int>("IncludedRoomRoomAtDisplayId");

                    b.Property<string>("Key")
                        .IsRequired();

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.HasIndex("IncludedRoomDisplayScreenId", "IncludedRoomRoomAtDisplayId");

                    b.ToTable("IncludedRoomConfiguration");
                });

            // Join table between screens and rooms with no surrogate Id. The composite key
            // (DisplayScreenId, RoomAtDisplayId) lets a room appear on a given screen at most
            // once. The key's own index starts with DisplayScreenId, so RoomAtDisplayId gets a
            // separate index for the room foreign key.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.IncludedRoomEntity", b =>
                {
                    b.Property<int>("DisplayScreenId");

                    b.Property<int>("RoomAtDisplayId");

                    b.HasKey("DisplayScreenId", "RoomAtDisplayId");

                    b.HasIndex("RoomAtDisplayId");

                    b.ToTable("IncludedRoom");
                });

            // Per-tenant key/value settings. Key is NOT NULL and Value may be NULL. Only TenantId
            // is indexed, so this schema does not stop a tenant from holding two rows with the
            // same Key.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RawConfigurationEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Key")
                        .IsRequired();

                    b.Property<int>("TenantId");

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.HasIndex("TenantId");

                    b.ToTable("RawConfiguration");
                });

            // The primary key is (TenantId, RoomAtDisplayId), but the unique index on
            // RoomAtDisplayId alone is stricter. Each room can have at most one state row in
            // total, which matches the one-to-one link declared below.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomAnalyticsCollectorStateEntity", b =>
                {
                    b.Property<int>("TenantId");

                    b.Property<int>("RoomAtDisplayId");

                    b.Property<DateTimeOffset>("LastRunAt");

                    b.HasKey("TenantId", "RoomAtDisplayId");

                    b.HasIndex("RoomAtDisplayId")
                        .IsUnique();

                    b.ToTable("RoomAnalyticsCollectorState");
                });

            // Holds one appointment's start and end for a room. It reaches its tenant only through
            // RoomAtDisplay, so it has no TenantId column.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomAppointmentRecordEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTimeOffset>("AppointmentEnd");

                    b.Property<string>("AppointmentId")
                        .IsRequired();

                    b.Property<DateTimeOffset>("AppointmentStart");

                    b.Property<int>("RoomAtDisplayId");

                    b.HasKey("Id");

                    b.HasIndex("RoomAtDisplayId");

                    b.ToTable("RoomAppointmentRecord");
                });

            // Type is the only required column here, while Capacity and LocationId are nullable
            // ints. TenantId is a non-nullable int, so each room belongs to exactly one tenant.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomAtDisplayEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Address");

                    b.Property<string>("CalendarTimeZoneId");

                    b.Property<int?>("Capacity");

                    b.Property<string>("CustomName");

                    b.Property<string>("Description");

                    b.Property<string>("GoogleCalendarId");

                    b.Property<string>("ImagePath");

                    b.Property<int?>("LocationId");

                    b.Property<string>("NameInDataSource");

                    b.Property<string>("SpaceSubdomain");

                    b.Property<int>("TenantId");

                    b.Property<string>("Type")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("TenantId");

                    b.ToTable("RoomAtDisplay");
                });

            // Keyed by (DisplayScreenId, DefectOptionId), so each defect option appears once per
            // screen. DefectOptionExternalId must hold the option's ExternalId, because the
            // foreign key below targets the pair (Id, ExternalId).
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomDefectOptionEntity", b =>
                {
                    b.Property<int>("DisplayScreenId");

                    b.Property<int>("DefectOptionId");

                    b.Property<int>("DefectOptionExternalId");

                    b.Property<bool>("Enabled");

                    b.Property<bool>("IsTriggered");

                    b.HasKey("DisplayScreenId", "DefectOptionId");

                    b.HasIndex("DefectOptionId", "DefectOptionExternalId");

                    b.ToTable("RoomDefectOption");
                });

            // Each row ties a CommandType, an AppointmentId and a RoomAddress, all NOT NULL, plus
            // Duration and RecordedAt, to one display screen.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.ScreenInteractivityRecordEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AppointmentId")
                        .IsRequired();

                    b.Property<string>("CommandType")
                        .IsRequired();

                    b.Property<int>("DisplayScreenId");

                    b.Property<int>("Duration");

                    b.Property<DateTimeOffset>("RecordedAt");

                    b.Property<string>("RoomAddress")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("DisplayScreenId");

                    b.ToTable("ScreenInteractivityRecord");
                });

            // Tags belong to a display screen, not directly to a tenant, and both Name and Origin
            // are required.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.TagEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("DisplayScreenId");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("Origin")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("DisplayScreenId");

                    b.ToTable("Tag");
                });

            // Like ActivationCode, this table has no TenantId and no relationship, so nothing in
            // this schema ties a message row to a tenant.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.TenantApplicationMessageEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Text")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("TenantApplicationMessage");
                });

            // The unique index on Name means no two tenants share a name. CallbackController
            // compares this name with the state value it receives.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.TenantEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Tenant");
                });

            // From here on, the Entity calls only add relationships. Each link from Tenant to a
            // child uses DeleteBehavior.Cascade: deleting a tenant deletes its app users, and the
            // other tenant links below behave the same way.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.AppUserEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("AppUsers")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Models.Entities.ConfirmedMeetingEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("ConfirmedMeetings")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Models.Entities.DefectOptionEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("DefectOptions")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The RoomAtDisplay link is optional and declares no cascade, so deleting a room does
            // not delete screens through it. The tenant link does cascade to the screen.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.DisplayScreenEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithMany()
                        .HasForeignKey("RoomAtDisplayId");

                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("DisplayScreens")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Models.Entities.FeatureToggleEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("FeatureToggles")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // This cascade completes a chain. Deleting a tenant removes its display screens, that
            // removes their IncludedRoom rows, and that in turn removes these configuration rows.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.IncludedRoomConfigurationEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.IncludedRoomEntity", "IncludedRoom")
                        .WithMany("IncludedRoomConfigurations")
                        .HasForeignKey("IncludedRoomDisplayScreenId", "IncludedRoomRoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both parents cascade, so an inclusion row and its configurations go when either its
            // screen or its room is deleted. The room side has no inverse collection on
            // RoomAtDisplay.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.IncludedRoomEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("IncludedRooms")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("RoomMate.Web.Models.Entities.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithMany()
                        .HasForeignKey("RoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Models.Entities.RawConfigurationEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("RawConfigurations")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // WithOne makes this a one-to-one link with the room. Either side could hold the key,
            // so HasForeignKey names this entity as the dependent. The state row is deleted with
            // its room or with its tenant.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomAnalyticsCollectorStateEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithOne("RoomAnalyticsCollectorState")
                        .HasForeignKey("RoomMate.Web.Models.Entities.RoomAnalyticsCollectorStateEntity", "RoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("RoomAnalyticsCollectorStates")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Appointment records are deleted with their room, and through the room with its
            // tenant.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomAppointmentRecordEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithMany("RoomAppointmentRecords")
                        .HasForeignKey("RoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomAtDisplayEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.TenantEntity", "Tenant")
                        .WithMany("RoomAtDisplays")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The second link targets the alternate key (Id, ExternalId) instead of DefectOption's
            // primary key. For an option with Id 3 and ExternalId 17, a row must hold
            // DefectOptionId 3 and DefectOptionExternalId 17; a row with (3, 18) has no matching
            // option.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.RoomDefectOptionEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("RoomDefectOptions")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("RoomMate.Web.Models.Entities.DefectOptionEntity", "DefectOption")
                        .WithMany("RoomDefectOptions")
                        .HasForeignKey("DefectOptionId", "DefectOptionExternalId")
                        .HasPrincipalKey("Id", "ExternalId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Interactivity records are deleted with their screen, and so with that screen's
            // tenant.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.ScreenInteractivityRecordEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("ScreenInteractivityRecords")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Tags are likewise deleted together with their screen.
            modelBuilder.Entity("RoomMate.Web.Models.Entities.TagEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Models.Entities.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("Tags")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
