/*
 * Creates two tables of an SQLite schema through Entity Framework Core migration calls. One is a
 * link table joining display screens to defect options, and the other holds configuration rows
 * that belong to included rooms. Both tables carry foreign keys into DisplayScreen, DefectOption
 * and IncludedRoom, so those tables must already exist when Up runs. Indexes are added only after
 * both tables are in place.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;

namespace RoomMate.Web.Data.Migrations.SqliteMigrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Up only adds schema objects and drops nothing, and its operations run in the order
        /// written.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "RoomDefectOption",
                columns: table => new
                {
                    DisplayScreenId = table.Column<Guid>(nullable: false),
                    DefectOptionId = table.Column<Guid>(nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    DefectName = table.Column<string>(maxLength: 80, nullable: true),
                    DefectOptionExternalId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key makes each screen and option pair unique, so a second row
                    // with the same DisplayScreenId and DefectOptionId is rejected whatever its
                    // other columns hold.
                    table.PrimaryKey("PK_RoomDefectOption", x => new { x.DisplayScreenId, x.DefectOptionId });
                    // With Cascade, deleting a DisplayScreen row also deletes every
                    // RoomDefectOption row that points at it.
                    table.ForeignKey(
                        name: "FK_RoomDefectOption_DisplayScreen_DisplayScreenId",
                        column: x => x.DisplayScreenId,
                        principalTable: "DisplayScreen",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // This reference uses two columns, so DefectOption must have a key over Id and
                    // ExternalId together. Both stored values must match one single DefectOption
                    // row, and deleting that row removes the links to it.
                    table.ForeignKey(
                        name: "FK_RoomDefectOption_DefectOption_DefectOptionId_DefectOptionExternalId",
                        columns: x => new { x.DefectOptionId, x.DefectOptionExternalId },
                        principalTable: "DefectOption",
                        principalColumns: new[] { "Id", "ExternalId" },
                        onDelete: ReferentialAction.Cascade);
                });

            // Id and the flag column name their store types explicitly, which overrides the
            // provider's default type mapping for Guid and bool.
            migrationBuilder.CreateTable(
                name: "IncludedRoomConfiguration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    IncludedRoomDisplayScreenId = table.Column<Guid>(nullable: false),
                    IncludedRoomRoomAtDisplayId = table.Column<Guid>(nullable: false),
                    LocationDetail = table.Column<string>(nullable: true),
                    DisplayImageId = table.Column<Guid>(nullable: true),
                    DisplayImageThumbnailId = table.Column<Guid>(nullable: true),
                    DisplayImageIsExternalImage = table.Column<bool>(type: "bit", nullable: false),
                    Priority = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // Each configuration row has its own Guid key, so one included room can own
                    // many configuration rows.
                    table.PrimaryKey("PK_IncludedRoomConfiguration", x => x.Id);
                    // This points at IncludedRoom's two-column key, and deleting an included room
                    // removes its configuration rows.
                    table.ForeignKey(
                        name: "FK_IncludedRoomConfiguration_IncludedRoom_IncludedRoomDisplayScreenId_IncludedRoomRoomAtDisplayId",
                        columns: x => new { x.IncludedRoomDisplayScreenId, x.IncludedRoomRoomAtDisplayId },
                        principalTable: "IncludedRoom",
                        principalColumns: new[] { "DisplayScreenId", "RoomAtDisplayId" },
                        onDelete: ReferentialAction.Cascade);
                });

            // This index supports looking up rows by screen, such as listing all defect options
            // for one display screen.
            migrationBuilder.CreateIndex(
                name: "IX_RoomDefectOption_DisplayScreenId",
                table: "RoomDefectOption",
                column: "DisplayScreenId");

            // The index columns match the two-column foreign key, so lookups by defect option use
            // both values.
            migrationBuilder.CreateIndex(
                name: "IX_RoomDefectOption_DefectOptionId_DefectOptionExternalId",
                table: "RoomDefectOption",
                columns: new[] { "DefectOptionId", "DefectOptionExternalId" });

            // This indexes the configuration Id column under its own index name.
            migrationBuilder.CreateIndex(
                name: "IX_IncludedRoomConfiguration_Id",
                table: "IncludedRoomConfiguration",
                column: "Id");
        }
    }
}
