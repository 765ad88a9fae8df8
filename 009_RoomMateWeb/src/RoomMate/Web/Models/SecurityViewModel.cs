/*
 * Settings-tab page data holding the security token, the PIN code and whether the public display
 * overview is hidden.
 */
namespace RoomMate.Web.Models
{
    public class SecurityViewModel : AbstractUserGuidanceModel, IAdminViewData
    {
        public string SecurityToken { get; set; }

        public string PinCode { get; set; }

        public bool HiddenPublicDisplayOverview { get; set; }

        public Tab SelectedTab => Tab.Settings;
    }
}
