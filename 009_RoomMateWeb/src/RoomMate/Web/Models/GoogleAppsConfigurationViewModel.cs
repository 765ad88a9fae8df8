/*
 * Settings form for the Google Apps data source: two required account addresses and an uploaded
 * private key file name, with a caption built from ProductName. MapToDomain turns the form into a
 * configuration bound to a tenant.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using SyreTor.Commons;
using SyreTor.ViewData;
using RoomMate.Web.DataSources.GoogleApps;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using RoomMate.Web.Validation;
using SyreTor.Localization;

namespace RoomMate.Web.Models
{
    public class GoogleAppsConfigurationViewModel : AbstractUserGuidanceModel, IAdminViewData, IUserGuidanceModel
    {
        public string Caption => ProductName + " Configuration";
        public Tab SelectedTab => Tab.Settings;

        [RequiredLocalized]
        [DisplayName("Principal email address")]
        [LocalizedHelp(Helps.Help16SetupPrincipalEmailAddressRequired)]
        public string PrincipalEmailAddress { get; set; }
        
        [RequiredLocalized]
        [DisplayName("Service account email address")]
        [LocalizedHelp(Helps.Help16SetupServiceAccountEmailAddressRequired)]
        public string ServiceAccountEmailAddress { get; set; }

        /// <summary>
        /// Required only conditionally, and not validated at all in demo mode. The error message
        /// asks the user to upload a key file.
        /// </summary>
        [ConditionallyRequired(SkipValidationInDemoMode = true, ErrorMessage = "Please upload a private key file")]
        public string PrivateKeyFileName { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Creates a new GoogleAppsConfiguration on each call and returns it typed as the base
        /// DataSourceConfiguration, with the three form fields copied onto it.
        /// </summary>
        public DataSourceConfiguration MapToDomain(Tenant tenant)
        {
            return new GoogleAppsConfiguration(tenant)
            {
                PrincipalEmailAddress = PrincipalEmailAddress,
                ServiceAccountEmailAddress = ServiceAccountEmailAddress,
                PrivateKeyFileName = PrivateKeyFileName
            };
        }
    }
}
