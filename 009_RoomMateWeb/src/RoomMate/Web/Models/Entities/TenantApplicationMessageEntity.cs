/*
 * Stores one message text under an integer id.
 */
namespace RoomMate.Web.Models.Entities
{
    public class TenantApplicationMessageEntity
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }
}
