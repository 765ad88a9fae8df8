/*
 * Migration 14 changes the Style of every display screen using Default to Black, and does nothing
 * when there is no DisplayScreen collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(14)]
    public class RenameDesigns : MigrationBase
    {
        public override void Up()
        {
            if(!Storage.Exists("DisplayScreen"))
                return;

            Storage.ChangePropertyValue<DisplayScreenShape, string>("DisplayScreen", "Style", "Black", d => d.Style == "Default");
        }

        private class DisplayScreenShape
        {
            public string Style { get; set; }
        }
    }
}
