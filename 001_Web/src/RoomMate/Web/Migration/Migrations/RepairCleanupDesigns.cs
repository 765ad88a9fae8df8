/*
 * Migration 18 sets reception and area screens that have the White-landscape style to the Black
 * style with a White custom style; screens of other types keep White-landscape.
 */
using Tallerel.Persistence.Xml;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(18)]
    public class RepairCleanupDesigns : MigrationBase
    {
        public override void Up()
        {
            if(!Storage.Exists("DisplayScreen"))
                return;


            // CustomStyle is set first because both filters test Style; changing Style first would
            // leave nothing for this step to match.
            Storage.ChangePropertyValue<DisplayScreenShape, string>("DisplayScreen", "CustomStyle", "White", d =>
                d.Style == "White-landscape"
                && (d.Type == "ReceptionDisplayScreen" || d.Type == "AreaDisplayScreen"));

            Storage.ChangePropertyValue<DisplayScreenShape, string>("DisplayScreen", "Style", "Black", d =>
                d.Style == "White-landscape"
                && (d.Type == "ReceptionDisplayScreen" || d.Type == "AreaDisplayScreen"));

        }

        private class DisplayScreenShape
        {
            public string Style { get; set; }

            [FromXmlAttribute("type")]
            public string Type { get; set; }
        }
    }
}
