/*
 * Room validator that requires display names to be unique within a tenant; the base class compares
 * strings ignoring case. The parameterless constructor uses the tenant that is current when the
 * validator is created.
 */
using RoomMate.Web.Tenancy;
using SyreTor.Models;
using SyreTor.Reflection;

namespace RoomMate.Web.Validation
{
    public class UniqueDisplayNameValidator : UniqueRoomPropertyValidator
    {
        public override string ErrorMessage
        {
            get
            {
                return "There already exists a room with this display name.";
            }
        }

        public UniqueDisplayNameValidator()
            : base(ReflectionHelper.GetAccessor<RoomAtDisplay>(x => x.DisplayName))
        {
        }

        public UniqueDisplayNameValidator(Tenant tenant)
            : base(tenant, ReflectionHelper.GetAccessor<RoomAtDisplay>(x => x.DisplayName))
        {
        }
    }
}
