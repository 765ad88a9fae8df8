/*
 * Migration 6 appends Swedish, Id 4 with code sv-SE, to the Language collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(6)]
    public class AddSwedishLanguage : MigrationBase
    {
        public override void Up()
        {
            Storage.AddCollectionItem("Language", new { Id = 4, Name = "Svensk", LanguageCode = "sv-SE" });
        }
    }
}
