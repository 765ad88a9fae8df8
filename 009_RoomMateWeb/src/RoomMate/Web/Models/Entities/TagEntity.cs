/*
 * Attaches a named tag, together with its origin, to a single display screen.
 */
namespace RoomMate.Web.Models.Entities
{
    public class TagEntity
    {
        public int Id { get; set; }
        public string Origin { get; set; }
        public string Name { get; set; }

        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
    }
}
