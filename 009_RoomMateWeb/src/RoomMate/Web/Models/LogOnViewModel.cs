/*
 * Sign-in form data: email and password carry the localized required and label attributes, while
 * the remember flag and redirect target are plain optional values.
 */
using SyreTor.Localization;

namespace RoomMate.Web.Models
{
    public class LogOnViewModel : AbstractUserGuidanceModel
    {
        [RequiredLocalized]
        [LocalizedLabel(Labels.Email)]
        public string Email { get; set; }

        [RequiredLocalized]
        [LocalizedLabel(Labels.Password)]
        public string Password { get; set; }

        public bool RememberMe { get; set; }

        public string RedirectUrl { get; set; }
    }
}
