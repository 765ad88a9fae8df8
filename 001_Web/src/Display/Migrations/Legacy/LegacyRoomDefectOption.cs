/*
 * Per-screen enabled and triggered flags for a defect option, held in
 * LegacyDisplayScreen.RoomDefectOptions.
 */
namespace Display.Migrations.Legacy
{
    internal class LegacyRoomDefectOption
    {
        public int DefectOptionId { get; set; }
        public bool Enabled { get; set; }
        public bool IsTriggered { get; set; }
    }
}
