/*
 * RequiredAttribute that passes every value when SkipValidationInDemoMode is set and the current
 * tenant is a demo tenant. The current tenant is looked up only when the flag is set.
 */
using System.ComponentModel.DataAnnotations;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Validation
{
    public class ConditionallyRequiredAttribute : RequiredAttribute
    {
        public bool SkipValidationInDemoMode { get; set; }

        public override bool IsValid(object value)
        {
            if (SkipValidationInDemoMode && Tenant.GetCurrentTenant().IsDemoTenant)
            {
                return true;
            }

            return base.IsValid(value);
        }
    }
}
