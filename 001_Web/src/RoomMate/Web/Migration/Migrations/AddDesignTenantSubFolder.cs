/*
 * Migration 15 creates a Design folder under the storage path, without reading or changing any
 * collection.
 */
using System.IO;
using System.Xml.Serialization;
using Tallerel.Persistence.Xml;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(15)]
    public class AddDesignTenantSubFolder : MigrationBase
    {
        public override void Up()
        {
            Storage.StoragePath.Combine("Design").Create();
        }

       
    }
}
