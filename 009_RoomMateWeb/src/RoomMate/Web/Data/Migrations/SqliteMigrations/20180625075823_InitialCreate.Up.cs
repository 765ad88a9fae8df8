/*
 * Builds the first SQLite schema, with Tenant at the root. Most tables carry a TenantId whose
 * foreign key cascades, and DisplayScreen and RoomAtDisplay cascade further to their records,
 * tags, links and configurations. Deleting a tenant row therefore reaches everything beneath it.
 * ActivationCode and TenantApplicationMessage have no foreign key and stand alone. Each table is
 * created after the tables it references, and all indexes come at the end, once every table
 * exists.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace RoomMate.Web.Data.Migrations.SqliteMigrations
{
    // The Up of InitialCreate (its Down and BuildTargetModel are in 20180625075823_InitialCreate.cs): creates the tables of that target model.
    [DbContext(typeof(StorageContext))]
    [Migration("20180625075823_InitialCreate")]
    public partial class InitialCreate : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Integer ids carry the "Sqlite:Autoincrement" annotation, which makes them INTEGER
        /// PRIMARY KEY AUTOINCREMENT columns. SQLite then never hands out the ids of deleted rows
        /// again.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Has no tenant column and no foreign key, so deleting a tenant leaves these rows in
            // place.
            migrationBuilder.CreateTable("ActivationCode", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Value = table.Column<string>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_ActivationCode", x => x.Id));

            // The root of the schema. The unique index IX_Tenant_Name at the end refuses a second
            // tenant with the same name. Under SQLite's default byte-wise collation, names that
            // differ only in case are both accepted.
            migrationBuilder.CreateTable("Tenant", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_Tenant", x => x.Id));

            // Holds only text and has no column linking it to a tenant.
            migrationBuilder.CreateTable("TenantApplicationMessage", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Text = table.Column<string>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_TenantApplicationMessage", x => x.Id));

            // Email and Password are required, while LanguageCode may be null. Only TenantId is
            // indexed, and that index is not unique.
            migrationBuilder.CreateTable("AppUser", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Email = table.Column<string>(nullable: false),
                    LanguageCode = table.Column<string>(nullable: true),
                    Password = table.Column<string>(nullable: false),
                    ShowHelp = table.Column<bool>(nullable: false),
                    TenantId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppUser", x => x.Id);
                    // The foreign key cascades, so deleting a tenant deletes its users.
                    table.ForeignKey("FK_AppUser_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Records a meeting's text id and confirmation time for a tenant. Nothing makes the
            // pair of TenantId and MeetingId unique, so the same meeting can be recorded twice.
            migrationBuilder.CreateTable("ConfirmedMeetings", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    MeetingConfirmationTime = table.Column<DateTimeOffset>(nullable: false),
                    MeetingId = table.Column<string>(nullable: false),
                    TenantId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ConfirmedMeetings", x => x.Id);
                    table.ForeignKey("FK_ConfirmedMeetings_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // ExternalId is required alongside the autoincrement Id. Together they form the target
            // of RoomDefectOption's composite foreign key.
            migrationBuilder.CreateTable("DefectOption", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    AllowCommentAtScreen = table.Column<bool>(nullable: false),
                    ConfirmationText = table.Column<string>(nullable: true),
                    DisplayName = table.Column<string>(nullable: false),
                    Email = table.Column<string>(nullable: false),
                    ExternalId = table.Column<int>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    TenantId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DefectOption", x => x.Id);
                    // Id alone is already unique, so this pair is always unique. The alternate key
                    // exists so that the pair can be referenced from RoomDefectOption.
                    table.UniqueConstraint("AK_DefectOption_Id_ExternalId", x => new { x.Id, x.ExternalId });
                    table.ForeignKey("FK_DefectOption_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Holds one flag per named feature and tenant. No constraint stops a tenant from
            // having two rows with the same Name.
            migrationBuilder.CreateTable("FeatureToggle", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    FeatureEnabled = table.Column<bool>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    TenantId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeatureToggle", x => x.Id);
                    table.ForeignKey("FK_FeatureToggle_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Key-value settings per tenant. Value may be null, but Key may not.
            migrationBuilder.CreateTable("RawConfiguration", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(nullable: false),
                    TenantId = table.Column<int>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RawConfiguration", x => x.Id);
                    table.ForeignKey("FK_RawConfiguration_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Only TenantId and Type are required. Name, address, time zone, calendar id, capacity
            // and the other columns may all be null.
            migrationBuilder.CreateTable("RoomAtDisplay", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Address = table.Column<string>(nullable: true),
                    CalendarTimeZoneId = table.Column<string>(nullable: true),
                    Capacity = table.Column<int>(nullable: true),
                    CustomName = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    GoogleCalendarId = table.Column<string>(nullable: true),
                    ImagePath = table.Column<string>(nullable: true),
                    LocationId = table.Column<int>(nullable: true),
                    NameInDataSource = table.Column<string>(nullable: true),
                    SpaceSubdomain = table.Column<string>(nullable: true),
                    TenantId = table.Column<int>(nullable: false),
                    Type = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RoomAtDisplay", x => x.Id);
                    table.ForeignKey("FK_RoomAtDisplay_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // A null in these nullable booleans and numbers is stored as null, distinct from false
            // or zero. HasSentIdleMail is the flag that the idle-display mail job sets after it
            // mails about a screen.
            migrationBuilder.CreateTable("DisplayScreen", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    AlternativeMeetingOwner = table.Column<string>(nullable: true),
                    AlternativeMeetingTitle = table.Column<string>(nullable: true),
                    BackgroundColor = table.Column<string>(nullable: true),
                    BackgroundImage = table.Column<string>(nullable: true),
                    BackgroundImageFit = table.Column<string>(nullable: true),
                    BookingEnabled = table.Column<bool>(nullable: true),
                    ConfirmationDeadlineLimit = table.Column<int>(nullable: true),
                    ConfirmationEnabled = table.Column<bool>(nullable: true),
                    ConfirmationInAdvanceLimit = table.Column<int>(nullable: true),
                    CustomStyle = table.Column<string>(nullable: true),
                    DateFormat = table.Column<string>(nullable: true),
                    EnableFrameColor = table.Column<bool>(nullable: false),
                    ExternalId = table.Column<int>(nullable: false),
                    FontColor = table.Column<string>(nullable: true),
                    FrameColorIntensity = table.Column<int>(nullable: false),
                    FutureTime = table.Column<int>(nullable: true),
                    HasSentIdleMail = table.Column<bool>(nullable: false),
                    IsActive = table.Column<bool>(nullable: false),
                    IsEnabled = table.Column<bool>(nullable: true),
                    LanguageId = table.Column<int>(nullable: false),
                    LastModifiedTime = table.Column<DateTimeOffset>(nullable: false),
                    Logo = table.Column<string>(nullable: true),
                    Name = table.Column<string>(nullable: false),
                    PagingInterval = table.Column<int>(nullable: false),
                    PinCodeRequired = table.Column<bool>(nullable: true),
                    ReschedulingEnabled = table.Column<bool>(nullable: true),
                    RoomAtDisplayId = table.Column<int>(nullable: true),
                    ShowMeetinglistButton = table.Column<bool>(nullable: true),
                    ShowPastMeetings = table.Column<bool>(nullable: true),
                    ShowRoomImage = table.Column<bool>(nullable: true),
                    SleepEnd = table.Column<string>(nullable: true),
                    SleepStart = table.Column<string>(nullable: true),
                    Style = table.Column<string>(nullable: true),
                    TenantId = table.Column<int>(nullable: false),
                    TimeFormat = table.Column<string>(nullable: true),
                    TimeZoneId = table.Column<string>(nullable: true),
                    Title = table.Column<string>(nullable: true),
                    Type = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DisplayScreen", x => x.Id);
                    // Restrict means a room still named by a screen's RoomAtDisplayId cannot be
                    // deleted until that screen points elsewhere or is removed. RoomAtDisplayId
                    // itself may be null.
                    table.ForeignKey("FK_DisplayScreen_RoomAtDisplay_RoomAtDisplayId", x => x.RoomAtDisplayId, "RoomAtDisplay", "Id", onDelete: ReferentialAction.Restrict);
                    // Deleting a tenant cascades to its screens.
                    table.ForeignKey("FK_DisplayScreen_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Holds the time analytics were last collected for a room (LastRunAt). It has no
            // autoincrement id; the pair below is its key.
            migrationBuilder.CreateTable("RoomAnalyticsCollectorState", table => new
                {
                    TenantId = table.Column<int>(nullable: false),
                    RoomAtDisplayId = table.Column<int>(nullable: false),
                    LastRunAt = table.Column<DateTimeOffset>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows one row per tenant and room. The unique index
                    // IX_RoomAnalyticsCollectorState_RoomAtDisplayId at the end narrows that to
                    // one row per room, whatever the tenant.
                    table.PrimaryKey("PK_RoomAnalyticsCollectorState", x => new { x.TenantId, x.RoomAtDisplayId });
                    table.ForeignKey("FK_RoomAnalyticsCollectorState_RoomAtDisplay_RoomAtDisplayId", x => x.RoomAtDisplayId, "RoomAtDisplay", "Id", onDelete: ReferentialAction.Cascade);
                    table.ForeignKey("FK_RoomAnalyticsCollectorState_Tenant_TenantId", x => x.TenantId, "Tenant", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Holds the start, end and text id of appointments per room. It has no tenant column
            // and is reached through the room, whose deletion cascades here.
            migrationBuilder.CreateTable("RoomAppointmentRecord", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    AppointmentEnd = table.Column<DateTimeOffset>(nullable: false),
                    AppointmentId = table.Column<string>(nullable: false),
                    AppointmentStart = table.Column<DateTimeOffset>(nullable: false),
                    RoomAtDisplayId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RoomAppointmentRecord", x => x.Id);
                    table.ForeignKey("FK_RoomAppointmentRecord_RoomAtDisplay_RoomAtDisplayId", x => x.RoomAtDisplayId, "RoomAtDisplay", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Links screens to the rooms they show, many to many. This is separate from the single
            // optional RoomAtDisplayId on DisplayScreen.
            migrationBuilder.CreateTable("IncludedRoom", table => new
                {
                    DisplayScreenId = table.Column<int>(nullable: false),
                    RoomAtDisplayId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The pair is the key, so a room can be linked to a given screen only once.
                    // The index on RoomAtDisplayId at the end serves lookups by room, which a key
                    // led by DisplayScreenId cannot serve.
                    table.PrimaryKey("PK_IncludedRoom", x => new { x.DisplayScreenId, x.RoomAtDisplayId });
                    table.ForeignKey("FK_IncludedRoom_DisplayScreen_DisplayScreenId", x => x.DisplayScreenId, "DisplayScreen", "Id", onDelete: ReferentialAction.Cascade);
                    table.ForeignKey("FK_IncludedRoom_RoomAtDisplay_RoomAtDisplayId", x => x.RoomAtDisplayId, "RoomAtDisplay", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Holds, per screen, which defect options are enabled and which are triggered.
            migrationBuilder.CreateTable("RoomDefectOption", table => new
                {
                    DisplayScreenId = table.Column<int>(nullable: false),
                    DefectOptionId = table.Column<int>(nullable: false),
                    DefectOptionExternalId = table.Column<int>(nullable: false),
                    Enabled = table.Column<bool>(nullable: false),
                    IsTriggered = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    // Allows one row per screen and option. DefectOptionExternalId is not part of
                    // the key; it is there for the foreign key below.
                    table.PrimaryKey("PK_RoomDefectOption", x => new { x.DisplayScreenId, x.DefectOptionId });
                    table.ForeignKey("FK_RoomDefectOption_DisplayScreen_DisplayScreenId", x => x.DisplayScreenId, "DisplayScreen", "Id", onDelete: ReferentialAction.Cascade);
                    // The pair must match an existing option's Id and ExternalId. If option 5
                    // holds ExternalId 2, a row with DefectOptionId 5 and DefectOptionExternalId 3
                    // is refused. Deleting the option deletes these rows.
                    table.ForeignKey("FK_RoomDefectOption_DefectOption_DefectOptionId_DefectOptionExternalId", x => new { x.DefectOptionId, x.DefectOptionExternalId },
                        "DefectOption", principalColumns: new[] { "Id", "ExternalId" }, onDelete: ReferentialAction.Cascade);
                });

            // Records commands given at a screen: their type, duration, meeting id, room address
            // and time. Every column is required.
            migrationBuilder.CreateTable("ScreenInteractivityRecord", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    AppointmentId = table.Column<string>(nullable: false),
                    CommandType = table.Column<string>(nullable: false),
                    DisplayScreenId = table.Column<int>(nullable: false),
                    Duration = table.Column<int>(nullable: false),
                    RecordedAt = table.Column<DateTimeOffset>(nullable: false),
                    RoomAddress = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ScreenInteractivityRecord", x => x.Id);
                    // These rows are deleted with their screen.
                    table.ForeignKey("FK_ScreenInteractivityRecord_DisplayScreen_DisplayScreenId", x => x.DisplayScreenId, "DisplayScreen", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Holds named tags of a screen, each with a required Origin text.
            migrationBuilder.CreateTable("Tag", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    DisplayScreenId = table.Column<int>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    Origin = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tag", x => x.Id);
                    table.ForeignKey("FK_Tag_DisplayScreen_DisplayScreenId", x => x.DisplayScreenId, "DisplayScreen", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Key-value settings for one screen-room link. Value may be null.
            migrationBuilder.CreateTable("IncludedRoomConfiguration", table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    IncludedRoomDisplayScreenId = table.Column<int>(nullable: false),
                    IncludedRoomRoomAtDisplayId = table.Column<int>(nullable: false),
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IncludedRoomConfiguration", x => x.Id);
                    // Refers to the IncludedRoom pair, so removing the link, or the screen or room
                    // behind it, removes these settings too.
                    table.ForeignKey("FK_IncludedRoomConfiguration_IncludedRoom_IncludedRoomDisplayScreenId_IncludedRoomRoomAtDisplayId", x => new { x.IncludedRoomDisplayScreenId, x.IncludedRoomRoomAtDisplayId },
                        "IncludedRoom", principalColumns: new[] { "DisplayScreenId", "RoomAtDisplayId" }, onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns on its own. These indexes serve lookups by
            // parent and the child-table checks that cascades and restricts make.
            migrationBuilder.CreateIndex("IX_AppUser_TenantId", "AppUser", "TenantId");
            migrationBuilder.CreateIndex("IX_ConfirmedMeetings_TenantId", "ConfirmedMeetings", "TenantId");
            migrationBuilder.CreateIndex("IX_DefectOption_TenantId", "DefectOption", "TenantId");
            migrationBuilder.CreateIndex("IX_DisplayScreen_RoomAtDisplayId", "DisplayScreen", "RoomAtDisplayId");
            migrationBuilder.CreateIndex("IX_DisplayScreen_TenantId", "DisplayScreen", "TenantId");
            migrationBuilder.CreateIndex("IX_FeatureToggle_TenantId", "FeatureToggle", "TenantId");
            migrationBuilder.CreateIndex("IX_IncludedRoom_RoomAtDisplayId", "IncludedRoom", "RoomAtDisplayId");
            // The column order matches the composite foreign key to IncludedRoom.
            migrationBuilder.CreateIndex("IX_IncludedRoomConfiguration_IncludedRoomDisplayScreenId_IncludedRoomRoomAtDisplayId", "IncludedRoomConfiguration", new[] { "IncludedRoomDisplayScreenId", "IncludedRoomRoomAtDisplayId" });
            migrationBuilder.CreateIndex("IX_RawConfiguration_TenantId", "RawConfiguration", "TenantId");
            // Being unique, this index allows at most one collector state per room.
            migrationBuilder.CreateIndex("IX_RoomAnalyticsCollectorState_RoomAtDisplayId", "RoomAnalyticsCollectorState", "RoomAtDisplayId", unique: true);
            migrationBuilder.CreateIndex("IX_RoomAppointmentRecord_RoomAtDisplayId", "RoomAppointmentRecord", "RoomAtDisplayId");
            migrationBuilder.CreateIndex("IX_RoomAtDisplay_TenantId", "RoomAtDisplay", "TenantId");
            // The column order matches the composite foreign key to DefectOption.
            migrationBuilder.CreateIndex("IX_RoomDefectOption_DefectOptionId_DefectOptionExternalId", "RoomDefectOption", new[] { "DefectOptionId", "DefectOptionExternalId" });
            migrationBuilder.CreateIndex("IX_ScreenInteractivityRecord_DisplayScreenId", "ScreenInteractivityRecord", "DisplayScreenId");
            migrationBuilder.CreateIndex("IX_Tag_DisplayScreenId", "Tag", "DisplayScreenId");
            // Makes tenant names unique, as described at the Tenant table.
            migrationBuilder.CreateIndex("IX_Tenant_Name", "Tenant", "Name", unique: true);
        }
    }
}
