using RoomMate.Web;
using Tallerel.Configuration;
using Xunit;

namespace RoomMate.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AppSettingIsReadAndConverted()
        {
            Assert.Equal(42, AppConfiguration.GetSetting("Tests.Number", 0));
        }

        [Fact]
        public void MissingAppSettingGivesTheDefault()
        {
            Assert.Equal(-1, AppConfiguration.GetSetting("Tests.Missing", -1));
        }

        [Fact]
        public void DeploymentSettingIsReadAndConverted()
        {
            Assert.Equal("rooms.example", DeploymentEnvironment.GetConfigurationSettingValue("Tests.Host", "screenhost.example"));
            Assert.True(DeploymentEnvironment.GetConfigurationSettingValue<bool>("Tests.Flag"));
        }

        [Fact]
        public void MissingDeploymentSettingFallsBackToAppSettingsThenDefault()
        {
            Assert.Equal(42, DeploymentEnvironment.GetConfigurationSettingValue("Tests.Number", 0));
            Assert.Null(DeploymentEnvironment.GetConfigurationSettingValue<string>("RedisConnectionString"));
        }
    }
}
