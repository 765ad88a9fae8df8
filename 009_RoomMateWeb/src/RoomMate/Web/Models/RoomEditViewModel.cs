/*
 * Edit form for one room as it appears on displays. ToModel copies a RoomAtDisplay into it, and
 * validation attributes check the address and the display name.
 */
using System.ComponentModel;
using SyreTor.Helpers;
using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.MvcExtensions.Validation;
using SyreTor.ViewData;
using RoomMate.Web.Validation;

namespace RoomMate.Web.Models
{
    public class RoomEditViewModel
    {
        public int Id { get; set; }
        
        /// <summary>
        /// Labelled "ID" in the form. It must be present, and UniqueRoomAddressValidator checks it
        /// for uniqueness.
        /// </summary>
        [DisplayName("ID")]
        [RequiredLocalized]
        [Unique(typeof(UniqueRoomAddressValidator))]
        public string Address { get; set; }

        [DisplayName("Name")]
        public string NameInDataSource { get; set; }

        /// <summary>
        /// Not required, but checked for uniqueness by its own validator.
        /// </summary>
        [DisplayName("Display name")]
        [Unique(typeof(UniqueDisplayNameValidator))]
        public string DisplayName { get; set; }
        
        public string Description { get; set; }
        
        public int? Capacity { get; set; }

        [LogoSelectListProvider]
        public string ImagePath { get; set; }

        public static RoomEditViewModel ToModel(RoomAtDisplay room)
        {
            return new RoomEditViewModel
                   {
                       Id = room.Id,
                       Address = room.Address,
                       NameInDataSource = room.NameInDataSource,
                       DisplayName = room.DisplayName,
                       Description = room.Description,
                       Capacity = room.Capacity,
                       ImagePath = room.ImagePath,
                   };
        }
    }
}
