/*
 * Makes ConfirmedMeetings.MeetingId unique. Up first removes duplicate rows and then swaps the
 * plain index for a unique one under the same name, and Down swaps it back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace RoomMate.Web.Data.Migrations.SqliteMigrations
{
    public partial class ConfirmedMeetingMeetingIdUnique : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Keeps only the lowest Id per MeetingId, so rows 3, 7 and 9 sharing one MeetingId
            // leave only 3. This must run before CreateIndex, because building a unique index
            // fails while duplicates exist.
            migrationBuilder.Sql(@"DELETE FROM ConfirmedMeetings WHERE Id NOT IN (SELECT min(Id) FROM ConfirmedMeetings GROUP BY MeetingId)");
            
            migrationBuilder.DropIndex(
                name: "IX_ConfirmedMeetings_MeetingId",
                table: "ConfirmedMeetings");

            migrationBuilder.CreateIndex(
                name: "IX_ConfirmedMeetings_MeetingId",
                table: "ConfirmedMeetings",
                column: "MeetingId",
                unique: true);
        }

        /// <summary>
        /// Deleted duplicate rows are not restored.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ConfirmedMeetings_MeetingId",
                table: "ConfirmedMeetings");

            migrationBuilder.CreateIndex(
                name: "IX_ConfirmedMeetings_MeetingId",
                table: "ConfirmedMeetings",
                column: "MeetingId");
        }
    }
}
