using System;
using System.ComponentModel.DataAnnotations;

namespace SyreTor.Localization
{
    /// <summary>
    /// Sets the required default error that usually displays next to required fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class RequiredLocalizedAttribute : RequiredAttribute
    {
        public override string FormatErrorMessage(string name)
        {
            // The field name fills the message's argument; any ErrorMessage set on the attribute
            // is not used here.
            return Localizer.Localize(Messages.TheFieldIsRequired, name);
        }
    }
}
