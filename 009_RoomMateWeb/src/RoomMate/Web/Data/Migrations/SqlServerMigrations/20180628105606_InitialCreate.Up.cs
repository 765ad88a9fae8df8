/*
 * Creates three SQL Server tables for the storage context, in the order the builder receives them.
 * DefectOption holds per-tenant options. RoomAnalyticsCollectorState keeps counters per tenant and
 * room. IncludedRoom links display screens to rooms. Each table's foreign keys point at Tenant,
 * RoomAtDisplay or DisplayScreen, so those tables must already exist when these statements run.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RoomMate.Web.Data;

namespace RoomMate.Web.Data.Migrations.SqlServerMigrations
{
    [DbContext(typeof(SqlServerStorageContext))]
    [Migration("20180628105606_InitialCreate")]
    public partial class InitialCreate : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Runs when the migration is applied and issues one CreateTable operation per table.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id and ExternalId are both required strings. Nullable columns such as EndUtc and
            // AutoStateActionIntervalInSeconds may be left empty, while the flags and dates must
            // always be set.
            migrationBuilder.CreateTable(
                name: "DefectOption",
                columns: table => new
                {
                    Id = table.Column<string>(nullable: false),
                    AutoStateActionIntervalInSeconds = table.Column<int>(nullable: true),
                    AutoStateActionText = table.Column<string>(nullable: true),
                    CreateDateUtc = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    DisplayOrder = table.Column<int>(nullable: false),
                    EndUtc = table.Column<DateTime>(nullable: true),
                    ExternalId = table.Column<string>(nullable: false),
                    ModifyDateUtc = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    PromptsForComment = table.Column<bool>(nullable: false),
                    PromptsForContactInfo = table.Column<bool>(nullable: false),
                    PromptsForElevator = table.Column<bool>(nullable: false),
                    TenantId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The string Id alone identifies each option row.
                    table.PrimaryKey("PK_DefectOption", x => x.Id);
                    // Because Id is already the primary key, the (Id, ExternalId) pair is unique
                    // anyway. Declaring it as an alternate key lets other tables reference both
                    // columns together with a composite foreign key.
                    table.UniqueConstraint("AK_DefectOption_Id_ExternalId", x => new { x.Id, x.ExternalId });
                    // Deleting a Tenant row also deletes all of its DefectOption rows.
                    table.ForeignKey(
                        name: "FK_DefectOption_Tenant_TenantId",
                        column: x => x.TenantId,
                        principalTable: "Tenant",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The table holds one running record of success, error and null-result counts for each
            // room within a tenant.
            migrationBuilder.CreateTable(
                name: "RoomAnalyticsCollectorState",
                columns: table => new
                {
                    TenantId = table.Column<string>(nullable: false),
                    RoomAtDisplayId = table.Column<string>(nullable: false),
                    ErrorsCount = table.Column<int>(nullable: false),
                    FirstMeetingEndDate = table.Column<DateTime>(nullable: false),
                    IsMeetingtHappening = table.Column<bool>(nullable: false),
                    NullResultsCount = table.Column<int>(nullable: false),
                    SuccessCount = table.Column<int>(nullable: false),
                    UpdateDateUtc = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is composite. For example, ("t1","r1") and ("t1","r2") are
                    // two separate rows, and a second insert of ("t1","r1") fails.
                    table.PrimaryKey("PK_RoomAnalyticsCollectorState", x => new { x.TenantId, x.RoomAtDisplayId });
                    // Deleting a RoomAtDisplay row removes its collector state rows.
                    table.ForeignKey(
                        name: "FK_RoomAnalyticsCollectorState_RoomAtDisplay_RoomAtDisplayId",
                        column: x => x.RoomAtDisplayId,
                        principalTable: "RoomAtDisplay",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // This key uses NoAction, so deleting a Tenant row that still has collector
                    // state rows fails. Those rows go away only through the RoomAtDisplay cascade
                    // or an explicit delete.
                    table.ForeignKey(
                        name: "FK_RoomAnalyticsCollectorState_Tenant_TenantId",
                        column: x => x.TenantId,
                        principalTable: "Tenant",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });

            // A join table in which each row states that a room is shown on a screen.
            migrationBuilder.CreateTable(
                name: "IncludedRoom",
                columns: table => new
                {
                    DisplayScreenId = table.Column<string>(nullable: false),
                    RoomAtDisplayId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each screen-room pair only once.
                    table.PrimaryKey("PK_IncludedRoom", x => new { x.DisplayScreenId, x.RoomAtDisplayId });
                    // Deleting a display screen removes its room links.
                    table.ForeignKey(
                        name: "FK_IncludedRoom_DisplayScreen_DisplayScreenId",
                        column: x => x.DisplayScreenId,
                        principalTable: "DisplayScreen",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a RoomAtDisplay row fails while any screen still includes it. The
                    // link must be removed first.
                    table.ForeignKey(
                        name: "FK_IncludedRoom_RoomAtDisplay_RoomAtDisplayId",
                        column: x => x.RoomAtDisplayId,
                        principalTable: "RoomAtDisplay",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });
        }
    }
}
