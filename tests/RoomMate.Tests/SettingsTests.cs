using System;
using System.IO;
using RoomMate.Web;
using Tallerel.Configuration;
using Xunit;

namespace RoomMate.Tests
{
    public class SettingsTests
    {
        static SettingsTests()
        {
            var appData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            Directory.CreateDirectory(appData);
            File.WriteAllText(Path.Combine(appData, "DeploymentSettings.xml"),
                "<settings><setting name=\"HostName\" value=\"rooms.example\" /><setting name=\"EnableBrowserAnalytics\" value=\"true\" /></settings>");
        }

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
            Assert.Equal("rooms.example", DeploymentEnvironment.GetConfigurationSettingValue("HostName", "screenhost.example"));
            Assert.True(DeploymentEnvironment.GetConfigurationSettingValue<bool>("EnableBrowserAnalytics"));
        }

        [Fact]
        public void MissingDeploymentSettingFallsBackToAppSettingsThenDefault()
        {
            Assert.Equal(42, DeploymentEnvironment.GetConfigurationSettingValue("Tests.Number", 0));
            Assert.Null(DeploymentEnvironment.GetConfigurationSettingValue<string>("RedisConnectionString"));
        }
    }
}
