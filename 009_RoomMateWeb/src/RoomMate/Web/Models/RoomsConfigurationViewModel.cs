/*
 * Carries the data for the rooms settings page: a paged list of room descriptions, the current
 * room page, data-source names and a set of capability flags, plus inherited status and message
 * for feedback.
 */
using RoomMate.Web.Domain;
using RoomMate.Web.Helpers;

namespace RoomMate.Web.Models
{
    public class RoomsConfigurationViewModel : AbstractUserGuidanceModel, IAdminViewData, IUserGuidanceModel
    {
        /// <summary>
        /// Caption and tab are fixed, the same on every instance.
        /// </summary>
        public string Caption
        {
            get { return "Rooms"; }
        }

        public Tab SelectedTab => Tab.Settings;

        public PagedList<RoomDescription> Rooms { get; set; }

        public bool IsDataSourceConfigured { get; set; }

        public int AvailableNumberOfRooms { get; set; }

        public string DataSourceDisplayName { get; set; }

        public string DataSourceProductName { get; set; }

        public string DataSourceAddressIdName { get; set; }

        public string SystemProductName { get; set; }

        public string TallerelDisplayInfo { get; set; }

        public bool SupportsAutoRoomDiscovery { get; set; }

        public bool SupportsRoomFinding { get; set; }

        public bool SupportsRoomCreation { get; set; }

        public int RoomPage { get; set; }
    }
}
