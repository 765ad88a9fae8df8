/*
 * Carries the data source and system product names shown on the rooms page.
 */
namespace RoomMate.Web.Models
{
    public class RoomIndexViewModel
    {
        public string DataSourceProductName { get; set; }
        public string SystemProductName { get; set; }
    }
}
