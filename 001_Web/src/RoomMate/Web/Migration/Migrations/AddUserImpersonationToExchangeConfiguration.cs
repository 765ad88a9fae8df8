/*
 * Migration 19 adds a nullable EwsUseImpersonation property to the configuration, but only when
 * the data source is Exchange; a fresh installation gets true and storage that already held data
 * gets false.
 */
using System.Linq;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(19)]
    public class AddUserImpersonationToExchangeConfiguration : MigrationBase
    {
        public override void Up()
        {
            // Single throws unless exactly one configuration item exists.
            var configuration = Storage.ReadCollection<ConfigurationShape>("RawConfiguration").Single();
            if (configuration.DataSource == "Exchange")
            {
                bool useImpersonation = !Context.ExistingStorage;
                Storage.AddProperty<bool?>("RawConfiguration", "EwsUseImpersonation", useImpersonation);
            }

        }
        private class ConfigurationShape
        {
            public string DataSource { get; set; }
        }



    }
}
