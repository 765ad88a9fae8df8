/*
 * Ties the uniqueness check to one tenant's rooms, using a property accessor fixed at
 * construction. The overrides are sealed, so subclasses choose only the property and the message.
 * The single-argument constructor captures the tenant that is current when the validator is
 * created, and later checks keep using that tenant.
 */
using System.Collections.Generic;
using SyreTor.Models;
using RoomMate.Web.Tenancy;
using SyreTor.Reflection;

namespace RoomMate.Web.Validation
{
    public abstract class UniqueRoomPropertyValidator : UniquePropertyValidator<RoomAtDisplay>
    {
        private readonly Tenant _tenant;
        private readonly Accessor _propertyAccessor;

        protected Tenant Tenant { get { return _tenant; } }

        protected UniqueRoomPropertyValidator(Accessor propertyAccessor)
            : this(Tenant.GetCurrentTenant(), propertyAccessor)
        {
        }

        protected UniqueRoomPropertyValidator(Tenant tenant, Accessor propertyAccessor)
        {
            _tenant = tenant;
            _propertyAccessor = propertyAccessor;
        }

        protected sealed override Accessor GetPropertyAccessor()
        {
            return _propertyAccessor;
        }

        protected sealed override RoomAtDisplay GetEntityById(int id)
        {
            return _tenant.GetRoomById(id);
        }

        protected sealed override IEnumerable<RoomAtDisplay> GetEntities()
        {
            return _tenant.GetRooms();
        }
    }
}
