using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// Equality and hashing depend only on SmtpAddress, compared case-insensitively, so resolution
    /// state never changes dictionary lookups.
    /// </summary>
    public class ExchangeAccount : IEwsPrincipalContext, IEquatable<ExchangeAccount>
    {
        private readonly IExchangeUserSettingsProvider _settingsProvider;
        /// <summary>
        /// Stays null until assigned. DetermineAccountStatus maps null to Unknown.
        /// </summary>
        internal AutodiscoverUserSettings Settings;


        /// <summary>
        /// Returns the SMTP address used to initialize this object.
        /// </summary>
        public string SmtpAddress { get; }

        /// <summary>
        /// Indicates the resolution status of the account.
        /// </summary>
        public ExchangeAccountResolutionStatus Status => DetermineAccountStatus(Settings);

        /// <summary>
        /// The primary SMTP address for this account (available for resolved accounts only)
        /// </summary>
        public string PrimarySmtpAddress
        {
            // Falls back to SmtpAddress only when the setting is absent. On an unresolved account
            // that cannot be resolved, TryObtainUserSetting throws instead.
            get
            {
                string result;
                if (!TryObtainUserSetting(UserSettingName.CasEmailAddress, out result))
                    return SmtpAddress;
                return result;
            }
        }

        /// <summary>
        /// Returns the user display name of the account (available for resolved accounts only).
        /// </summary>
        public string DisplayName
        {
            get
            {
                string result;
                if (!TryObtainUserSetting(UserSettingName.UserDisplayName, out result))
                    return SmtpAddress;
                return result;
            }
        }

        /// <summary>
        /// Indicates whether this account is resolved and ready for processing.
        /// </summary>
        public bool IsResolved => Status == ExchangeAccountResolutionStatus.Resolved;

        /// <summary>
        /// Leaves _settingsProvider null, so accounts built only through this constructor, as
        /// AssumeResolved does, cannot resolve on demand.
        /// </summary>
        private ExchangeAccount(string smtpAddress)
        {
            if (smtpAddress == null)
                throw new ArgumentNullException(nameof(smtpAddress));

            SmtpAddress = smtpAddress;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ExchangeAccount"/>.
        /// </summary>
        /// <param name="smtpAddress">SMTP address of the account.</param>
        /// <param name="settingsProvider">Settings provider to be used.</param>
        public ExchangeAccount(string smtpAddress, IExchangeUserSettingsProvider settingsProvider) : this(smtpAddress)
        {
            if (settingsProvider == null)
                throw new ArgumentNullException(nameof(settingsProvider));

            _settingsProvider = settingsProvider;
            // Resolution runs eagerly only when the provider already holds settings for the
            // address. Otherwise it is deferred until a setting is first read.
            if (_settingsProvider.HasSettings(smtpAddress))
                _settingsProvider.Resolve(this);
        }

        /// <summary>
        /// Formats the SMTP address of this account formatted to be used in logs and having resolution errors
        /// appended to the message as appropriate.
        /// </summary>
        public string FormatLogMessage(string message)
        {
            return FormatLogMessage(string.Empty, message);
        }

        /// <summary>
        /// Formats the SMTP address of this account formatted to be used in logs and having resolution errors
        /// appended to the message as appropriate.
        /// </summary>
        public string FormatLogMessage(string prefix, string message)
        {
            // Identifiers that are not email addresses are left out of the line. The prefix is
            // then joined to the message without a separator.
            if (!Utils.EmailRegex.IsMatch(SmtpAddress))
                return prefix + message;

            // Example: prefix "Sync", message "done", resolved alias a@x with primary b@x gives
            // "Sync|b@x(a@x)|done".
            if (!string.IsNullOrEmpty(prefix) && !prefix.EndsWith("|")) prefix += "|";

            var account = SmtpAddress;
            // PrimarySmtpAddress is read only when the account is resolved, so it cannot throw
            // here.
            if (!IsResolved)
                account += " (" + Status.ToString() + ")";
            else if (!SmtpAddress.Equals(PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase))
                account = PrimarySmtpAddress + "(" + SmtpAddress + ")";

            return prefix + account + "|" + message;
        }

        public override bool Equals(object obj)
        {
            var account = obj as ExchangeAccount;
            return Equals(account);
        }

        public bool Equals(ExchangeAccount other)
        {
            if (other == null)
                return false;
            return SmtpAddress.Equals(other.SmtpAddress, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lower-casing keeps the hash consistent with the case-insensitive comparison in
            // Equals.
            return SmtpAddress.ToLowerInvariant().GetHashCode();
        }

        /// <summary>
        /// For Erroneous accounts the message lists "Failed" and/or the autodiscover error, joined
        /// by "|". Example: "a@x (Erroneous)|Failed".
        /// </summary>
        public string ToSummary()
        {
            var parts = string.Empty;
            if (Status == ExchangeAccountResolutionStatus.Erroneous)
            {
                var ad = Settings;
                if (ad != null)
                {
                    if (!ad.AutodiscoverRequestSucceeded)
                        parts = "Failed";

                    if (ad.Error != AutodiscoverErrorCode.NoError)
                    {
                        if (parts.Length > 0) parts += "|";
                        parts += ad.Error.ToString();
                    }
                }
            }

            return FormatLogMessage(parts);
        }

        bool TryObtainUserSetting(UserSettingName userSetting, out string userSettingValue)
        {
            var ad = Settings;
            // Reading a setting on an unresolved account makes one resolution attempt. With no
            // provider, or when Resolve returns false, an InvalidOperationException is thrown.
            if (DetermineAccountStatus(ad) != ExchangeAccountResolutionStatus.Resolved)
            {
                if (_settingsProvider == null || !_settingsProvider.Resolve(this))
                    throw new InvalidOperationException("The " + userSetting.ToString() +
                                                        " setting can only be accessed on resolved accounts. Account status is: " +
                                                        Status.ToString());
                // Re-read because Resolve works on this instance and may have replaced Settings.
                ad = Settings;
            }

            object val;
            // A missing key or a non-string value yields false, which lets callers fall back to
            // SmtpAddress.
            ad.Settings.TryGetValue(userSetting, out val);
            userSettingValue = val as string;

            return (userSettingValue != null);
        }

        /// <summary>
        /// Creates a virtual resolved account intended for use in testing where the resolved SMTP address and the passed SMTP
        /// address are identical.
        /// </summary>
        /// <param name="smtpAddress">SMTP Address of a Mailbox</param>
        /// <returns>Resolved ExchangeAccount instance.</returns>
        public static ExchangeAccount AssumeResolved(string smtpAddress)
        {
            // Only CasEmailAddress is populated, so DisplayName falls back to SmtpAddress.
            var result = new ExchangeAccount(smtpAddress)
            {
                Settings = new AutodiscoverUserSettings
                {
                    AutodiscoverRequestSucceeded = true,
                    Error = AutodiscoverErrorCode.NoError,
                    RetrievedAt = DateTime.Now,
                    Settings = new Dictionary<UserSettingName, object>
                    {
                        {UserSettingName.CasEmailAddress, smtpAddress}
                    }
                }
            };

            return result;
        }

        private static ExchangeAccountResolutionStatus DetermineAccountStatus(AutodiscoverUserSettings settings)
        {
            if (settings == null)
                return ExchangeAccountResolutionStatus.Unknown;
            // Checked before the generic failure test so that invalid users are reported as
            // InvalidAccount rather than Erroneous.
            if (settings.Error == AutodiscoverErrorCode.InvalidUser)
                return ExchangeAccountResolutionStatus.InvalidAccount;
            if (!settings.AutodiscoverRequestSucceeded || settings.Error != AutodiscoverErrorCode.NoError)
                return ExchangeAccountResolutionStatus.Erroneous;
            return ExchangeAccountResolutionStatus.Resolved;
        }
    }

}
