/*
 * Validation attribute that treats null as valid, leaving presence to a Required attribute. Any
 * other value is converted to a string and checked by EmailValidator.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Tallerel.Utils;

namespace RoomMate.Web.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class EmailAddressAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }

            EmailValidator validator = new EmailValidator();
            return validator.IsValidEmail(Convert.ToString(value));
        }
    }
}
