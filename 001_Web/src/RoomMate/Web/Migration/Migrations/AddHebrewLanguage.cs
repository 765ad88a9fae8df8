/*
 * Migration 13 appends Hebrew, Id 8 with code he, to the Language collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(13)]
    public class AddHebrewLanguage : MigrationBase
    {
        public override void Up()
        {
            Storage.AddCollectionItem("Language", new { Id = 8, Name = "Hebrew", LanguageCode = "he" });
        }
    }
}
