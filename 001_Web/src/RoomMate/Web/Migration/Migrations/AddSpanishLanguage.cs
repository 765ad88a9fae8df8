/*
 * Migration 20 appends Spanish, Id 9 with code es-ES, to the Language collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(20)]
    public class AddSpanishLanguage : MigrationBase
    {
        public override void Up()
        {
            Storage.AddCollectionItem("Language", new { Id = 9, Name = "Spanish", LanguageCode = "es-ES" });
        }
    }
}
