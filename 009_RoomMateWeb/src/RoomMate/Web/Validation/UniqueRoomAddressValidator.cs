/*
 * Room validator that requires addresses to be unique within a tenant. The error text uses the
 * data source's own name for the address field.
 */
using RoomMate.Web.Tenancy;
using SyreTor.Models;
using SyreTor.Reflection;

namespace RoomMate.Web.Validation
{
    public class UniqueRoomAddressValidator : UniqueRoomPropertyValidator
    {
        public override string ErrorMessage
        {
            get
            {
                return "There already exists a room with this " + Tenant.GetDataSource().AddressIdentifierName + ".";
            }
        }

        public UniqueRoomAddressValidator()
            : base(ReflectionHelper.GetAccessor<RoomAtDisplay>(x => x.Address))
        {
        }

        public UniqueRoomAddressValidator(Tenant tenant)
            : base(tenant, ReflectionHelper.GetAccessor<RoomAtDisplay>(x => x.Address))
        {
        }
    }
}
