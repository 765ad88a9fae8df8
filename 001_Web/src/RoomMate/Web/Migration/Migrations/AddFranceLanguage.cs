/*
 * Migration 9 appends a French entry, Id 7 with code fr, to the Language collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(9)]
    public class AddFranceLanguage : MigrationBase
    {
        public override void Up()
        {
            Storage.AddCollectionItem("Language", new { Id = 7, Name = "Français", LanguageCode = "fr" });
        }
    }
}
