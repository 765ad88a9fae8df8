/*
 * Room entry from the RoomAtDisplay collection, with a computed DisplayName that LegacyData.Load
 * uses to name screens stored without a name.
 */
namespace Display.Migrations.Legacy
{
    using Tallerel.Persistence.Xml;

    internal class LegacyRoomAtDisplay
    {
        [FromXmlAttribute("type")]
        public string Type { get; set; }
        public int Id { get; set; }

        public string NameInDataSource { get; set; }
        public string CustomName { get; set; }

        public string Address { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        public int? Capacity { get; set; }

        public int LocationId { get; set; }

        public string GoogleCalendarId { get; set; }
        public string CalendarTimeZoneId { get; set; }
        public string SpaceSubdomain { get; set; }


        /// <summary>
        /// Falls back from CustomName to NameInDataSource to Address, skipping null or empty
        /// values. For example, CustomName "" with NameInDataSource "Room A" gives "Room A".
        /// Address is returned even when it is null or empty.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(CustomName))
                {
                    return CustomName;
                }

                if (!string.IsNullOrEmpty(NameInDataSource))
                {
                    return NameInDataSource;
                }

                return Address;
            }
        }
    }
}
