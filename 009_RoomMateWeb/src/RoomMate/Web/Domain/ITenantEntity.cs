/*
 * An IEntity that also carries a settable Tenant it belongs to.
 */
using Tallerel.Persistence;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Domain
{
    public interface ITenantEntity : IEntity
    {
        Tenant Tenant { get; set; }
    }
}
