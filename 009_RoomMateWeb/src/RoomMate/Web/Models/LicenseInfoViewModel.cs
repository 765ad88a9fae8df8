/*
 * Settings-tab page data for a license. Simple facts are read live from the wrapped license, while
 * the validation messages and the list of four per-screen-type licenses are captured once at
 * construction.
 */
using System;
using System.Collections.Generic;
using SyreTor.Services;

namespace RoomMate.Web.Models
{
    public class LicenseInfoViewModel : AbstractUserGuidanceModel, IAdminViewData
    {
        public LicenseInfoViewModel(ApplicationLicense license)
        {
            License = license;
            // Validate runs only here, so later changes to the license do not update these
            // messages.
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
