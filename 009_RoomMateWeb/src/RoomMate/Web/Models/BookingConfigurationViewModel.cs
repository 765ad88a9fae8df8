using SyreTor.Localization;
using RoomMate.Web.DataSources.Booking;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace RoomMate.Web.Models
{
    /// <summary>
    /// Service URL, login and password are required on submit; Domain is optional.
    /// </summary>
    public class BookingConfigurationViewModel : AbstractUserGuidanceModel, IAdminViewData, IUserGuidanceModel
    {
        public string Caption
        {
            // A null ProductName yields just " Configuration", since string concatenation treats
            // null as empty.
            get { return this.ProductName + " Configuration"; }
        }

        public Tab SelectedTab
        {
            get { return Tab.Settings; }
        }

        /// <summary>
        /// Gets or sets service url
        /// </summary>
        [RequiredLocalized]
        [LocalizedLabel(Labels.EwsUrl_Label)]
        [DataSourceAwareHelp(Helps.EwsUrl_Help)]
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets account login
        /// </summary>
        [RequiredLocalized]
        [LocalizedLabel(Labels.EwsUserName_Label)]
        [DataSourceAwareHelp(Helps.EwsUserName_Help)]
        public string ServiceAccountLogin { get; set; }

        /// <summary>
        /// Gets or sets account password
        /// </summary>
        [RequiredLocalized]
        [LocalizedLabel(Labels.EwsPassword_Label)]
        [DataSourceAwareHelp(Helps.EwsPassword_Help)]
        public string ServiceAccountPassword { get; set; }

        /// <summary>
        /// Gets or sets domain name
        /// </summary>
        [LocalizedLabel(Labels.EwsDomain_Label)]
        [DataSourceAwareHelp(Helps.EwsDomain_Help)]
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets Product name for configuration
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Maps fields to <see cref="DataSourceConfiguration"/>
        /// </summary>
        public DataSourceConfiguration MapToDomain(Tenant tenant)
        {
            // Builds a new configuration for the tenant on each call. Only ServiceUrl is
            // normalised: null becomes empty and surrounding whitespace is trimmed. Login,
            // password and domain pass through unchanged, null included.
            var configuration = new BookingConfiguration(tenant)
            {
                ServiceUrl = (ServiceUrl ?? "").Trim(),
                ServiceAccountLogin = ServiceAccountLogin,
                ServiceAccountPassword = ServiceAccountPassword,
                Domain = this.Domain
            };
            return configuration;
        }
    }

}
