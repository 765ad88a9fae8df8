/*
 * Admin settings view data under the Settings tab, with a caption taken from the site-wide data
 * source product name.
 */
using SyreTor.ViewData;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Models
{
    public class XmlConfigurationViewModel : AbstractUserGuidanceModel, IAdminViewData, IUserGuidanceModel
    {
        public string Caption => SiteConfiguration.DataSourceProductName + " Configuration";
        public Tab SelectedTab => Tab.Settings;
    }
}
