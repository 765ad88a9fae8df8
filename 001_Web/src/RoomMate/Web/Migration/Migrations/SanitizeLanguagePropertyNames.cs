/*
 * Migration 2 renames the Language properties name and language_code, which migration 1 creates,
 * to Name and LanguageCode.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(2)]
    public class SanitizeLanguagePropertyNames : MigrationBase
    {
        public override void Up()
        {
            Storage.RenameProperty("Language", "name", "Name");
            Storage.RenameProperty("Language", "language_code", "LanguageCode");
        }
    }
}
