/*
 * Migration 3 adds a DataSource property, with the value Exchange, to the RawConfiguration
 * collection.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(3)]
    public class AddDataSourceConfiguration : MigrationBase
    {
        public override void Up()
        {
            Storage.AddProperty<string>("RawConfiguration", "DataSource", "Exchange");
        }
    }
}
