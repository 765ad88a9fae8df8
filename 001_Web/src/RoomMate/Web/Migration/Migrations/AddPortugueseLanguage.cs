/*
 * Migration 8 appends Portuguese, Id 6 with code pt-BR, to the Language collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(8)]
    public class AddPortugueseLanguage : MigrationBase
    {
        public override void Up()
        {
            Storage.AddCollectionItem("Language", new { Id = 6, Name = "Portuguese", LanguageCode = "pt-BR" });
        }
    }
}
