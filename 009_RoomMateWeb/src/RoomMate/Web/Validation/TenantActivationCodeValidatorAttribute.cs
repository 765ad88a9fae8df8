/*
 * Checks that a value is an existing activation code. Null passes, and a non-string fails. A
 * string passes only if the repository holds it; a repository is created and disposed on each
 * check. The error text is fixed and ignores the field name.
 */
using System.ComponentModel.DataAnnotations;
using RoomMate.Web.Data;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Validation
{
    public class TenantActivationCodeValidatorAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }

            string stringValue = value as string;
            if (stringValue == null)
            {
                return false;
            }

            using (IDataRepository dataRepository = TenantManagerHelper.CreateDataRepository())
            {
                return dataRepository.ActivationCodeExists(stringValue);
            }
        }

        public override string FormatErrorMessage(string name)
        {
            return "Activation code is incorrect";
        }
    }
}
