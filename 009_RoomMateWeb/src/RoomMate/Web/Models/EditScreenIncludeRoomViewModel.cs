/*
 * One room's row when editing a screen: its inclusion checkbox, the wayfinding icon choices and
 * the chosen icon.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace RoomMate.Web.Models
{
    public class EditScreenIncludedRoomsViewModel
    {
        public CheckBoxListItem IncludedRoomSelection { get; set; }
        public List<SelectListItem> WayfindingIcons { get; set; }
        public string SelectedWayfindingIcon { get; set; }
    }
}
