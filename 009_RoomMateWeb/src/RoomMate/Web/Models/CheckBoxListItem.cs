/*
 * One checkbox option: its identifier, its label and whether it is checked.
 */
namespace RoomMate.Web.Models
{
    public class CheckBoxListItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public bool Checked { get; set; }
    }
}
