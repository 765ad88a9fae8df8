/*
 * Migration 17 applies only to Google Apps configurations: it reduces PrivateKeyFilePath to its
 * file name and renames the property to PrivateKeyFileName.
 */
using System.IO;
using System.Linq;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(17)]
    public class MakeGoogleAppsPrivateKeyFilePathRelative : MigrationBase
    {
        public override void Up()
        {
            // Single throws unless exactly one configuration item exists.
            var configuration = Storage.ReadCollection<ConfigurationShape>("RawConfiguration").Single();

            if(configuration.DataSource == "GoogleApps")
            {
                if (!string.IsNullOrEmpty(configuration.PrivateKeyFilePath))
                {
                    // For example, C:\keys\app.p12 becomes app.p12.
                    var privateKeyFileName = Path.GetFileName(configuration.PrivateKeyFilePath);
                    Storage.ChangePropertyValue<ConfigurationShape, string>("RawConfiguration", "PrivateKeyFilePath", privateKeyFileName, cfg => true);
                }
                // The rename comes after the value change, which still targets the old name; an
                // empty path is renamed without its value being changed.
                Storage.RenameProperty("RawConfiguration", "PrivateKeyFilePath", "PrivateKeyFileName");


            }
            
        }

        private class ConfigurationShape
        {
            public string DataSource { get; set; }
            public string PrivateKeyFilePath { get; set; }
        }
    }
}
