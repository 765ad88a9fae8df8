using RoomMate.Web.DataSources.Cobot;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using System.ComponentModel.DataAnnotations;
using SyreTor.Localization;

namespace RoomMate.Web.Models
{
    public class CobotConfigurationViewModel : AbstractUserGuidanceModel, IAdminViewData, IUserGuidanceModel
    {

        public string Caption
        {
            get { return ProductName + " Configuration"; }
        }

        public Tab SelectedTab
        {
            get { return Tab.Settings; }
        }

        /// <summary>
        /// Starts as empty rather than null.
        /// </summary>
        public string CobotAccountInfo { get; set; } = string.Empty;
        public bool HasApiAccessBeenAuthorized { get; set; }

        /// <summary>
        /// Gets text for "Authorize" link inside configuration
        /// </summary>
        public string CobotApiAuthorizationLinkText
        {
            get
            {
                // The link wording depends only on whether API access has already been authorized.
                return HasApiAccessBeenAuthorized
                    ? "Re-authorize this account"
                    : "Authorize Tallerel Display to access your Cobot account.";
            }
        }

        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets url that is used to launch authorization of display app to get access to Cobot acount data
        /// </summary>
        public string AuthorizationUrl { get; set; }

        /// <summary>
        /// Gets onclick script for button Authorize via Cobot
        /// </summary>
        /// <returns></returns>
        public string GetAuthorizationButtonClickHandler()
        {
            // A null or empty URL falls back to the demo-mode alert. "return false" in both
            // branches cancels the element's default click action.
            return string.IsNullOrEmpty(AuthorizationUrl)
                ? "alert('This functionality is not available in demo mode.'); return false;"
                : $"window.location.href='{AuthorizationUrl}'; return false;";
        }

        /// <summary>
        /// Maps fields to <see cref="DataSourceConfiguration"/>
        /// </summary>
        public DataSourceConfiguration MapToDomain(Tenant tenant)
        {
            // Returns the tenant's existing configuration instance, not a new one. The cast throws
            // if the tenant's configuration is not a CobotConfiguration.
            var configuration = (CobotConfiguration)tenant.DataSourceConfiguration;
            configuration.MapToViewModel(this);
            return configuration;
        }
    }
}
