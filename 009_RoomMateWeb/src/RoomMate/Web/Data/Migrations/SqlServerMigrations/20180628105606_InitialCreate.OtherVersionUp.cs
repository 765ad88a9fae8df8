/*
 * Creates two SQL Server tables through EF Core's migration builder when the migration is applied.
 * One is a link table that ties display screens to defect options, and the other holds
 * configurations that belong to included rooms. Up only adds tables and constraints, so the
 * DisplayScreen, DefectOption and IncludedRoom tables that its foreign keys reference must already
 * exist when it runs.
 */
namespace RoomMate.Web.Data.Migrations.SqlServerMigrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "RoomDefectOption",
                columns: table => new
                {
                    DisplayScreenId = table.Column<string>(nullable: false),
                    DefectOptionId = table.Column<string>(nullable: false),
                    DefectOptionExternalId = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The composite key lets each defect option appear at most once per display
                    // screen, while the same option can still be linked to many screens.
                    table.PrimaryKey("PK_RoomDefectOption", x => new { x.DisplayScreenId, x.DefectOptionId });
                    // Cascade means that deleting a display screen also deletes its rows in this
                    // table.
                    table.ForeignKey(
                        name: "FK_RoomDefectOption_DisplayScreen_DisplayScreenId",
                        column: x => x.DisplayScreenId,
                        principalTable: "DisplayScreen",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With NoAction, deleting a DefectOption row that is still referenced here
                    // fails. Because DefectOptionExternalId is nullable, SQL Server does not check
                    // this composite key for rows where that column is null.
                    table.ForeignKey(
                        name: "FK_RoomDefectOption_DefectOption_DefectOptionId_DefectOptionExternalId",
                        column: x => new { x.DefectOptionId, x.DefectOptionExternalId },
                        principalTable: "DefectOption",
                        principalColumns: new[] { "Id", "ExternalId" },
                        onDelete: ReferentialAction.NoAction);
                });

            migrationBuilder.CreateTable(
                name: "IncludedRoomConfiguration",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false),
                    IncludedRoomDisplayScreenId = table.Column<string>(nullable: false),
                    IncludedRoomRoomAtDisplayId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IncludedRoomConfiguration", x => x.Id);
                    // Both columns must together match an IncludedRoom's (DisplayScreenId,
                    // RoomAtDisplayId) pair, and removing that included room cascades to its
                    // configurations.
                    table.ForeignKey(
                        name: "FK_IncludedRoomConfiguration_IncludedRoom_IncludedRoomDisplayScreenId_IncludedRoomRoomAtDisplayId",
                        column: x => new { x.IncludedRoomDisplayScreenId, x.IncludedRoomRoomAtDisplayId },
                        principalTable: "IncludedRoom",
                        principalColumns: new[] { "DisplayScreenId", "RoomAtDisplayId" },
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
