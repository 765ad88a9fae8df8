/*
 * Stored message text for a tenant. None is one shared instance with Id 0 and null Text.
 */
using Tallerel.Persistence;

namespace RoomMate.Web.Tenancy
{
    public class TenantApplicationMessage : IEntity
    {
        public static readonly TenantApplicationMessage None = new TenantApplicationMessage();

        public int Id { get; set; }

        public string Text { get; set; }
    }
}
