/*
 * RequiredAttribute that applies only in a multi-tenant deployment and passes every value
 * otherwise. Its error text is the localized FieldRequired message, filled with the field name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SyreTor;
using SyreTor.Localization;

namespace RoomMate.Web.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class RequiredInMultiTenancyAttribute : RequiredAttribute
    {
        public override bool IsValid(object value)
        {
            if (!Constants.IsMultiTenant)
            {
                return true;
            }

            return base.IsValid(value);
        }

        public override string FormatErrorMessage(string name)
        {
            return Localizer.Localize(Messages.FieldRequired, name);
        }
    }
}
