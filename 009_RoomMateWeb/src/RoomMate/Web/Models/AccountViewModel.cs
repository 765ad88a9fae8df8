/*
 * Base for account forms that collect an email and a password entered twice. Attributes require a
 * valid email and a password of at least six characters, and the class-level attribute checks that
 * Password and RepeatPassword match. Error messages come from localized resources.
 */
using System.ComponentModel.DataAnnotations;
using SyreTor.Localization;
using SyreTor.Localization.Resources;
using SyreTor.MvcExtensions;
using RoomMate.Web.Validation;

namespace RoomMate.Web.Models
{
    [PropertiesMustMatch("Password", "RepeatPassword",
    ErrorMessageResourceType = typeof(MessageResources),
    ErrorMessageResourceName = "PasswordMismatch")]
    [LocalizedHelp(Helps.RepeatPassword)]
    public abstract class AccountViewModel : AbstractUserGuidanceModel, IUserGuidanceModel
    {

        [RequiredLocalized]
        [Validation.EmailAddress(ErrorMessageResourceType = typeof(MessageResources),
            ErrorMessageResourceName = "EnterValidEmail")]
        [LocalizedLabel(Labels.Email)]
        [LocalizedHelp(Helps.Email)]
        public string Email { get; set; }

        /// <summary>
        /// RegularExpression must match the whole value, so this demands six or more characters; an
        /// empty value is not rejected by this attribute alone.
        /// </summary>
        [RegularExpression(".{6,}", ErrorMessageResourceName = "PleaseEnterPassword", ErrorMessageResourceType = typeof(MessageResources))]
        [LocalizedLabel(Labels.Password)]
        [LocalizedHelp(Helps.Password)]
        public abstract string Password { get; set; }

        [LocalizedLabel(Labels.RepeatPassword)]
        [LocalizedHelp(Helps.RepeatPassword)]
        public abstract string RepeatPassword { get; set; }
    }
}
