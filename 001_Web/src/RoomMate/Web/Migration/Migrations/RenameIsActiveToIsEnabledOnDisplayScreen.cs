/*
 * Migration 5 renames the IsActive property of display screens to IsEnabled, and skips storage
 * that has no DisplayScreen collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(5)]
    public class RenameIsActiveToIsEnabledOnDisplayScreen : MigrationBase
    {
        public override void Up()
        {
            if (!Storage.Exists("DisplayScreen"))
                return;

            Storage.RenameProperty("DisplayScreen", "IsActive", "IsEnabled");
        }
    }
}
