/*
 * Tests that deployment settings are read as the requested type, with the given default returned
 * when the key is missing.
 */
using RoomMate.Web;
using Xunit;

namespace RoomMate.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DeploymentSettingComesFromTheDeploymentFileElseFromAppSettingsElseTheDefault()
        {
            Assert.True(DeploymentEnvironment.GetConfigurationSettingValue<bool>("Tests.Flag"));
            Assert.Equal(42, DeploymentEnvironment.GetConfigurationSettingValue("Tests.Number", 0));
            Assert.Equal("screenhost.example", DeploymentEnvironment.GetConfigurationSettingValue("Tests.Missing", "screenhost.example"));
        }
    }
}
