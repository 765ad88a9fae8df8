/*
 * Migration 10 copies the resource images through ResourceImageHelper into an images folder under
 * the storage path.
 */
using RoomMate.Web.Helpers;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(10)]
    public class CopyResourceImagesToTenantFolder : MigrationBase
    {
        public override void Up()
        {
            ResourceImageHelper.CopyResourceImagesToPath( Storage.StoragePath.Combine("images"));
        }
    }
}
