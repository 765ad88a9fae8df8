/*
 * Changes the SQL Server column ConfirmedMeetings.MeetingId to a required varchar(512) and adds a
 * non-unique index on it, so the database can find confirmed meetings by meeting id through the
 * index instead of scanning the table. Up applies the change in two steps that must stay in this
 * order, and Down undoes them in reverse order. BuildTargetModel records the whole entity model as
 * it stands after this migration. Entity Framework Core compares that snapshot with the current
 * model when it creates the next migration, to work out what that migration must change. The
 * attributes bind the class to SqlServerStorageContext and give the migration id that the
 * migrations history table stores once the migration has run.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using RoomMate.Web.Data;

namespace RoomMate.Web.Data.Migrations.SqlServerMigrations
{
    [DbContext(typeof(SqlServerStorageContext))]
    [Migration("20190227150923_AddedConfirmedMeetingIndex")]
    public class AddedConfirmedMeetingIndex : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Runs when migrating forward. The column is narrowed before the index is built. The old
        /// column had no explicit type, so it used the provider's default unbounded string mapping
        /// (nvarchar(max) on SQL Server), and SQL Server cannot use such a column as an index key.
        /// A varchar(512) key takes at most 512 bytes, which is within the index key size limit.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows must already hold MeetingId values of at most 512 characters, or SQL
            // Server stops the conversion with a truncation error and the migration fails. varchar
            // holds non-Unicode text, so characters outside the database code page cannot be kept
            // as they were. nullable: false matches the old column, because oldNullable is left at
            // its default of false.
            migrationBuilder.AlterColumn<string>(
                name: "MeetingId",
                table: "ConfirmedMeetings",
                type: "varchar(512)",
                nullable: false,
                oldClrType: typeof(string));

            // The index is not unique, so several rows may share one MeetingId. It only speeds up
            // searches and joins on that column. The name follows the IX_Table_Column pattern, and
            // the snapshot below must produce the same name or the next migration would rename the
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_ConfirmedMeetings_MeetingId",
                table: "ConfirmedMeetings",
                column: "MeetingId");
        }

        /// <summary>
        /// Reverses Up in the opposite order. The index depends on MeetingId, so it must be dropped
        /// before the column goes back to an unbounded type that SQL Server cannot index.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ConfirmedMeetings_MeetingId",
                table: "ConfirmedMeetings");

            // With no type given, the column returns to the default string mapping. oldType names
            // varchar(512) so the provider knows what it converts from. Widening keeps every
            // existing value.
            migrationBuilder.AlterColumn<string>(
                name: "MeetingId",
                table: "ConfirmedMeetings",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "varchar(512)");
        }

        /// <summary>
        /// Snapshot of the model after this migration. Entity types are named by strings rather
        /// than CLR types, so the snapshot stays valid if the classes change later. It makes two
        /// passes over the entities: the first sets columns, keys and indexes, and the second adds
        /// relationships, so every relationship refers to an entity type that is already declared.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // SequenceHiLo makes every key marked ValueGeneratedOnAdd come from a database
            // sequence. The client reserves a block of ids from the sequence and hands them out
            // itself, so new rows get their ids before insert without one round trip per row.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.5")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.SequenceHiLo);

            modelBuilder.Entity("RoomMate.Web.Data.ActivationCodeEntity", b =>
                {
                    // Each Id below with ValueGeneratedOnAdd uses the HiLo strategy set above.
                    // Composite keys further down do not, because their values come from the rows
                    // they link.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    // IsRequired makes the column NOT NULL. String properties without it, such as
                    // LanguageCode below, may hold null.
                    b.Property<string>("Value")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("ActivationCode");
                });

            modelBuilder.Entity("RoomMate.Web.Data.AppUserEntity", b =>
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

                    // This TenantId index, like the one on each table owned by a tenant, backs the
                    // foreign key to Tenant declared in the second pass.
                    b.HasIndex("TenantId");

                    b.ToTable("AppUser");
                });

            // This is the entity that Up changes. The varchar(512) type and the MeetingId index
            // below must match what Up creates, or the next migration would try to change them
            // again.
            modelBuilder.Entity("RoomMate.Web.Data.ConfirmedMeetingEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTimeOffset>("MeetingConfirmationTime");

                    // MeetingId is the only property in this snapshot that has an explicit column
                    // type. Every other string keeps the default mapping.
                    b.Property<string>("MeetingId")
                        .IsRequired()
                        .HasColumnType("varchar(512)");

                    b.Property<int>("TenantId");

                    b.HasKey("Id");

                    b.HasIndex("MeetingId");

                    b.HasIndex("TenantId");

                    b.ToTable("ConfirmedMeetings");
                });

            modelBuilder.Entity("RoomMate.Web.Data.DefectOptionEntity", b =>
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

            modelBuilder.Entity("RoomMate.Web.Data.DisplayScreenEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AlternativeMeetingOwner");

                    b.Property<string>("AlternativeMeetingTitle");

                    b.Property<string>("BackgroundColor");

                    b.Property<string>("BackgroundImage");

                    b.Property<string>("BackgroundImageFit");

                    // bool? and int? properties map to NULL-able columns, so null is a value
                    // distinct from false or zero. The non-nullable bool and int properties, such
                    // as EnableFrameColor, always hold a value.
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

                    b.Property<DateTimeOffset>("LastModifiedTime");

                    b.Property<string>("Logo");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("PagingInterval");

                    b.Property<bool?>("PinCodeRequired");

                    b.Property<bool?>("ReschedulingEnabled");

                    // RoomAtDisplayId is int?, so a screen can exist without a room. The
                    // relationship declared in the second pass keeps it optional.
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

            modelBuilder.Entity("RoomMate.Web.Data.FeatureToggleEntity", b =>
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

            modelBuilder.Entity("RoomMate.Web.Data.IncludedRoomConfigurationEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("IncludedRoomDisplayScreenId");

                    b.Property<int>("IncludedRoomRoomAtDisplayId");

                    b.Property<string>("Key")
                        .IsRequired();

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    // This composite index matches the two-part foreign key to IncludedRoom, whose
                    // primary key is the pair (DisplayScreenId, RoomAtDisplayId).
                    b.HasIndex("IncludedRoomDisplayScreenId", "IncludedRoomRoomAtDisplayId");

                    b.ToTable("IncludedRoomConfiguration");
                });

            modelBuilder.Entity("RoomMate.Web.Data.IncludedRoomEntity", b =>
                {
                    b.Property<int>("DisplayScreenId");

                    b.Property<int>("RoomAtDisplayId");

                    // There is no generated Id. A row is identified by the screen and room it
                    // links, so each room can appear at most once per screen. A second insert of
                    // the same pair fails on the primary key.
                    b.HasKey("DisplayScreenId", "RoomAtDisplayId");

                    b.HasIndex("RoomAtDisplayId");

                    b.ToTable("IncludedRoom");
                });

            modelBuilder.Entity("RoomMate.Web.Data.RawConfigurationEntity", b =>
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

            modelBuilder.Entity("RoomMate.Web.Data.RoomAnalyticsCollectorStateEntity", b =>
                {
                    b.Property<int>("TenantId");

                    b.Property<int>("RoomAtDisplayId");

                    b.Property<DateTimeOffset>("LastRunAt");

                    // The key is tenant plus room, but the unique index on RoomAtDisplayId alone
                    // means each room has at most one state row whatever its tenant. This backs
                    // the one-to-one relationship declared in the second pass.
                    b.HasKey("TenantId", "RoomAtDisplayId");

                    b.HasIndex("RoomAtDisplayId")
                        .IsUnique();

                    b.ToTable("RoomAnalyticsCollectorState");
                });

            modelBuilder.Entity("RoomMate.Web.Data.RoomAppointmentRecordEntity", b =>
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

            modelBuilder.Entity("RoomMate.Web.Data.RoomAtDisplayEntity", b =>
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

            modelBuilder.Entity("RoomMate.Web.Data.RoomDefectOptionEntity", b =>
                {
                    b.Property<int>("DisplayScreenId");

                    b.Property<int>("DefectOptionId");

                    b.Property<int>("DefectOptionExternalId");

                    b.Property<bool>("Enabled");

                    b.Property<bool>("IsTriggered");

                    // The key is screen plus defect option, so each option appears at most once
                    // per screen. DefectOptionExternalId repeats the option's ExternalId so that
                    // the foreign key can target the pair (Id, ExternalId). The composite index
                    // serves that key.
                    b.HasKey("DisplayScreenId", "DefectOptionId");

                    b.HasIndex("DefectOptionId", "DefectOptionExternalId");

                    b.ToTable("RoomDefectOption");
                });

            modelBuilder.Entity("RoomMate.Web.Data.ScreenInteractivityRecordEntity", b =>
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

            modelBuilder.Entity("RoomMate.Web.Data.TagEntity", b =>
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

            modelBuilder.Entity("RoomMate.Web.Data.TenantApplicationMessageEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Text")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("TenantApplicationMessage");
                });

            modelBuilder.Entity("RoomMate.Web.Data.TenantEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    // Tenant names are unique across the table. Inserting a second tenant with an
                    // existing name fails in the database.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Tenant");
                });

            // Second pass: relationships. All of them cascade except the optional screen-to-room
            // link. Deleting a Tenant removes its users, screens, rooms and other owned rows, and
            // deleting a screen removes its included rooms, tags, defect options and interactivity
            // records.
            modelBuilder.Entity("RoomMate.Web.Data.AppUserEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("AppUsers")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.ConfirmedMeetingEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("ConfirmedMeetings")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.DefectOptionEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("DefectOptions")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.DisplayScreenEntity", b =>
                {
                    // This is the one relationship without cascade delete, so screens that refer
                    // to a room through RoomAtDisplayId are not deleted with that room. WithMany()
                    // gives the room no navigation back to these screens.
                    b.HasOne("RoomMate.Web.Data.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithMany()
                        .HasForeignKey("RoomAtDisplayId");

                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("DisplayScreens")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.FeatureToggleEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("FeatureToggles")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.IncludedRoomConfigurationEntity", b =>
                {
                    // The foreign key has two columns because IncludedRoom's key is composite.
                    // Both values must match one existing IncludedRoom row, and deleting that row
                    // removes its configurations.
                    b.HasOne("RoomMate.Web.Data.IncludedRoomEntity", "IncludedRoom")
                        .WithMany("IncludedRoomConfigurations")
                        .HasForeignKey("IncludedRoomDisplayScreenId", "IncludedRoomRoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.IncludedRoomEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("IncludedRooms")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // WithMany() without a name gives a room no navigation to the screens that
                    // include it, yet deleting the room still removes those IncludedRoom rows
                    // through the cascade.
                    b.HasOne("RoomMate.Web.Data.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithMany()
                        .HasForeignKey("RoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.RawConfigurationEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("RawConfigurations")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.RoomAnalyticsCollectorStateEntity", b =>
                {
                    // WithOne, together with the dependent type named in HasForeignKey, makes
                    // RoomAnalyticsCollectorState the dependent side of a one-to-one relationship
                    // with RoomAtDisplay. This matches the unique RoomAtDisplayId index above.
                    b.HasOne("RoomMate.Web.Data.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithOne("RoomAnalyticsCollectorState")
                        .HasForeignKey("RoomMate.Web.Data.RoomAnalyticsCollectorStateEntity", "RoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("RoomAnalyticsCollectorStates")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.RoomAppointmentRecordEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.RoomAtDisplayEntity", "RoomAtDisplay")
                        .WithMany("RoomAppointmentRecords")
                        .HasForeignKey("RoomAtDisplayId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.RoomAtDisplayEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.TenantEntity", "Tenant")
                        .WithMany("RoomAtDisplays")
                        .HasForeignKey("TenantId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.RoomDefectOptionEntity", b =>
                {
                    b.HasOne("RoomMate.Web.Data.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("RoomDefectOptions")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // HasPrincipalKey points the foreign key at (Id, ExternalId) instead of
                    // DefectOption's primary key, which turns that pair into an alternate key
                    // backed by a unique constraint. Each RoomDefectOption row must therefore
                    // carry both the option's Id and its matching ExternalId.
                    b.HasOne("RoomMate.Web.Data.DefectOptionEntity", "DefectOption")
                        .WithMany("RoomDefectOptions")
                        .HasForeignKey("DefectOptionId", "DefectOptionExternalId")
                        .HasPrincipalKey("Id", "ExternalId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.ScreenInteractivityRecordEntity", b =>
                {
                    // Interactivity records belong to one screen and are removed with it.
                    b.HasOne("RoomMate.Web.Data.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("ScreenInteractivityRecords")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("RoomMate.Web.Data.TagEntity", b =>
                {
                    // Each tag belongs to exactly one screen through the required DisplayScreenId.
                    // Deleting the screen deletes its tags.
                    b.HasOne("RoomMate.Web.Data.DisplayScreenEntity", "DisplayScreen")
                        .WithMany("Tags")
                        .HasForeignKey("DisplayScreenId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
