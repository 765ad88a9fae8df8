using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SyreTor;
using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.Services;
using RoomMate.Web.Domain;
using RoomMate.Web.Validation;

namespace RoomMate.Web.Models
{
    public class LogOnViewModel : AbstractUserGuidanceModel
    {
        [RequiredLocalized]
        [LocalizedLabel(Labels.Email)]
        public string Email { get; set; }

        [RequiredLocalized]
        [LocalizedLabel(Labels.Password)]
        public string Password { get; set; }

        public bool RememberMe { get; set; }

        public string RedirectUrl { get; set; }
    }

    public class SendEmailViewModel : AbstractUserGuidanceModel
    {
        [RequiredLocalized]
        [Validation.EmailAddress(ErrorMessageResourceType = typeof(SyreTor.Localization.Resources.MessageResources), ErrorMessageResourceName = "EnterValidEmail")]
        [LocalizedLabel(Labels.Email)]
        public string Email { get; set; }
    }

    // The model of the mail ~/Views/Account/PasswordMail.cshtml that carries a new password.
    public class PasswordMailViewModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    // First-run setup (Setup/Index -> Account/Create): the administrator account and the data source.
    public class CreateAccountViewModel : AccountViewModel
    {
        [RequiredLocalized]
        public override string Password { get; set; }

        [RequiredLocalized]
        public override string RepeatPassword { get; set; }

        [RequiredLocalized]
        public string DataSource { get; set; }

        [RequiredInMultiTenancy]
        [TenantActivationCodeValidator]
        public string ActivationCode { get; set; }

        [MustBeTrue]
        public bool EULA { get; set; }

        public IEnumerable<string> DataSourceNames => DataSourceFunctions.GetDataSourceNames();

        public bool IsMultiTenant => Constants.IsMultiTenant;
    }

    // Account/Edit: an empty password keeps the present one.
    public class EditAccountViewModel : AccountViewModel, IAdminViewData
    {
        public override string Password { get; set; }

        public override string RepeatPassword { get; set; }

        public Tab SelectedTab => Tab.Settings;
    }

    public class SecurityViewModel : AbstractUserGuidanceModel, IAdminViewData
    {
        public string SecurityToken { get; set; }

        public string PinCode { get; set; }

        public bool HiddenPublicDisplayOverview { get; set; }

        public Tab SelectedTab => Tab.Settings;
    }

    public class LicenseInfoViewModel : AbstractUserGuidanceModel, IAdminViewData
    {
        public LicenseInfoViewModel(ApplicationLicense license)
        {
            License = license;
            LicenseMessages = license.Validate().LicenseMessages;
            ScreenLicenses = new[] { license.RoomScreenLicense, license.ReceptionScreenLicense, license.AreaScreenLicense, license.MobileScreenLicense };
        }

        public ApplicationLicense License { get; }
        public string CustomerName => License.CustomerName;
        public DateTime Expiration => License.Expiration;
        public bool IsExpired => License.IsExpired;
        public bool IsTrial => License.IsTrial;
        public IList<string> LicenseMessages { get; }
        public IEnumerable<ScreenTypeLicence> ScreenLicenses { get; }

        public Tab SelectedTab => Tab.Settings;
    }
}
