/*
 * Combines the parsed license values with live usage statistics. The constructor builds one
 * ScreenTypeLicence per display type, and each reads its usage counts from the statistics object
 * through lambdas, so remaining counts follow current usage. Validate runs three checks in a fixed
 * order on one LicenseResult. Each failing check clears earlier messages first, so the message
 * from the last failing check is what callers see. IsLicenseFileFound and IsLicenseFileValid are
 * plain settable flags that Validate reads, so they must be set before it is called.
 */
using System;
using System.Collections.Generic;
using SyreTor.Models;
using SyreTor.Statistics;

namespace SyreTor.Services
{
    public class ApplicationLicense
    {
        public string LicensePath { get; set; }

        public string CustomerName => this.LicenseData.CustomerName;

        public DateTime Expiration => this.LicenseData.Expiration;

        /// <summary>
        /// Compares dates only, so a license whose expiration date is today already counts as
        /// expired.
        /// </summary>
        public bool IsExpired => Expiration.Date <= Tallerel.SystemTime.Now.Date;

        public bool IsLicenseFileFound { get; set; }
        public bool IsLicenseFileValid { get; set; }

        private LicenseData LicenseData { get; }

        public static ApplicationLicense Current { get; set; }

        public ApplicationStatistics Statistics { get; }

        /// <summary>
        /// True only when none of the four display types has a positive license count.
        /// </summary>
        public bool IsTrial => RoomScreenLicense.IsTrial && ReceptionScreenLicense.IsTrial && AreaScreenLicense.IsTrial && MobileScreenLicense.IsTrial;

        /// <summary>
        /// Exact, case-sensitive match on the customer name read from the file.
        /// </summary>
        public bool IsPartnerLicense => CustomerName == "Partner License";

        public ScreenTypeLicence RoomScreenLicense { get; }
        public ScreenTypeLicence ReceptionScreenLicense { get; }
        public ScreenTypeLicence AreaScreenLicense { get; }
        public ScreenTypeLicence MobileScreenLicense { get; }

        public ApplicationLicense(ApplicationStatistics statistics, LicenseData licenseData)
        {
            LicenseData = licenseData ?? throw new ArgumentNullException(nameof(licenseData));
            Statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));

            // Interactive room licenses equal the room screen count when the interactivity module
            // is on, and are zero otherwise.
            RoomScreenLicense = new ScreenTypeLicence(LicenseData.MaxRoomScreens, LicenseData.ScreenInteractivityModule ? LicenseData.MaxRoomScreens : 0, () => Statistics.ActiveRoomScreenCount, () => Statistics.ActiveInteractiveRoomScreenCount) { Name = "Room display license"};
            ReceptionScreenLicense = new ScreenTypeLicence(LicenseData.MaxReceptionScreens, 0, () => Statistics.ActiveReceptionScreenCount, () => 0) { Name = "Reception display license" };
            // The area total adds plain and interactive area screens in long arithmetic, so two
            // large int values can't overflow; ScreenTypeLicence then caps the sum at
            // int.MaxValue.
            AreaScreenLicense = new ScreenTypeLicence((long)LicenseData.MaxAreaScreens + LicenseData.MaxInteractiveAreaScreens, LicenseData.MaxInteractiveAreaScreens, () => Statistics.ActiveAreaScreenCount, () => Statistics.ActiveInteractiveAreaScreenCount) { Name = "Area display license" };
            // Uses the constructor without interactivity, so the mobile license has no interactive
            // count.
            MobileScreenLicense = new ScreenTypeLicence(LicenseData.MaxRoomsOnMobileDisplay, () => Statistics.MobileDisplayRoomCount) { Name = "Mobile display license" };
        }

        public ScreenTypeLicence GetLicenseByScreenType(DisplayScreenType type)
        {
            if (type == DisplayScreenType.Room)
            {
                return RoomScreenLicense;
            }

            if (type == DisplayScreenType.Reception)
            {
                return ReceptionScreenLicense;
            }

            if (type == DisplayScreenType.Area)
            {
                return AreaScreenLicense;
            }

            if (type == DisplayScreenType.Mobile)
            {
                return MobileScreenLicense;
            }

            // Any type outside the four handled ones is rejected.
            throw new ArgumentOutOfRangeException(nameof(type));
        }

        #region Validation

        public LicenseResult Validate()
        {
            var licenseResult = new LicenseResult();
            // Order matters: expiration first, then file validity, then existence. A missing file
            // fails both later checks, so its messages end as just LicenseNotFound. An invalid
            // file replaces any expiry messages with LicenseInvalid.
            ValidateExpiration(licenseResult);
            ValidateValidation(licenseResult);
            ValidateExists(licenseResult);

            return licenseResult;
        }

        private void ValidateExpiration(LicenseResult licenseResult)
        {
            if (IsExpired)
            {
                licenseResult.ClearMessages();
                licenseResult.AddMessage(LicenseMessageType.LicenseExpired, LicenseMessageType.LicenseExpired.GetLocalizedMessage(Expiration.Date.ToShortDateString()));
            }
            else if ((Expiration - DateTime.Now).TotalDays < 30)
            {
                // Reached only when the license is not expired and fewer than 30 days remain. The
                // day count is truncated, so 10.6 days left is shown as 10.
                licenseResult.AddMessage(LicenseMessageType.LicenseNearExpirationWarning, LicenseMessageType.LicenseNearExpirationWarning.GetLocalizedMessage((int)((Expiration - DateTime.Now).TotalDays)));
            }   
        }

        private void ValidateValidation(LicenseResult licenseResult)
        {
            if (false == IsLicenseFileFound || false == IsLicenseFileValid)
            {
                licenseResult.ClearMessages();
                licenseResult.AddMessage(LicenseMessageType.LicenseInvalid);  
            }
        }

        private void ValidateExists(LicenseResult licenseResult)
        {
            if (false == IsLicenseFileFound)
            {
                licenseResult.ClearMessages();
                licenseResult.AddMessage(LicenseMessageType.LicenseNotFound);
            }
        }

        #endregion
    }

    public class LicenseResult
    {
        public List<string> LicenseMessages { get; } = new List<string>();
        
        /// <summary>
        /// True when at least one message exists and none of them set the stop flag, for example
        /// when there is only a near-expiration warning.
        /// </summary>
        public bool HasOnlyWarningMessages => LicenseMessages.Count > 0 && false == HasStopMessages;

        public bool HasStopMessages { get; private set; }

        public void AddMessage(LicenseMessageType type)
        {
            AddMessage(type, type.GetLocalizedMessage());
        }

        public void AddMessage(LicenseMessageType type, string message)
        {
            LicenseMessages.Add(message);

            // Only the three failure types set the stop flag; any other type, such as the
            // near-expiration warning, adds its text alone.
            switch (type)
            {
                case LicenseMessageType.LicenseExpired:
                    HasStopMessages = true;
                    break;
                case LicenseMessageType.LicenseInvalid:
                    HasStopMessages = true;
                    break;
                case LicenseMessageType.LicenseNotFound:
                    HasStopMessages = true;
                    break;
            }
        }

        public void ClearMessages()
        {
            LicenseMessages.Clear();
        }
    }
}
