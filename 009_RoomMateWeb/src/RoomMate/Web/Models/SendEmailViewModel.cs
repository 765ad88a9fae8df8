/*
 * Form data with one email field, required and checked as an address, whose error text comes from
 * the EnterValidEmail message resource.
 */
using SyreTor.Localization;

namespace RoomMate.Web.Models
{
    public class SendEmailViewModel : AbstractUserGuidanceModel
    {
        [RequiredLocalized]
        [Validation.EmailAddress(ErrorMessageResourceType = typeof(SyreTor.Localization.Resources.MessageResources), ErrorMessageResourceName = "EnterValidEmail")]
        [LocalizedLabel(Labels.Email)]
        public string Email { get; set; }
    }
}
