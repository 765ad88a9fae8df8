/*
 * Migration 7 appends German, Id 5 with code de-DE, to the Language collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(7)]
    public class AddGermanLanguage : MigrationBase
    {
        public override void Up()
        {
            Storage.AddCollectionItem("Language", new { Id = 5, Name = "Deutsch", LanguageCode = "de-DE" });
        }
    }
}
