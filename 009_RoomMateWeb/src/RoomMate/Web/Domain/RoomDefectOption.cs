/*
 * Holds a defect option id with its enabled and triggered flags.
 */
namespace RoomMate.Web.Domain
{
    public class RoomDefectOption
    {
        public int DefectOptionId { get; set; }

        public bool Enabled { get; set; }

        public bool IsTriggered { get; set; }
    }
}
