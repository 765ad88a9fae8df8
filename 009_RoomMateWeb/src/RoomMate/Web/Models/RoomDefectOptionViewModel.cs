/*
 * Per-room view of a defect option: its display text, comment and confirmation settings,
 * recipient, and whether it has been triggered.
 */
namespace RoomMate.Web.Models
{
    public class RoomDefectOptionViewModel
    {
        public int Id { get; set; }

        public string DisplayName { get; set; }

        public bool AllowCommentAtScreen { get; set; }

        public string ConfirmationText { get; set; }

        public string Email { get; set; }

        public bool IsTriggered { get; set; }
    }
}
