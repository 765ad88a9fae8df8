/*
 * Kinds of license message, numbered 0 to 3. Each carries a LocalizedMessage key, so the text
 * shown to users is localized per member.
 */
using SyreTor.Localization;

namespace SyreTor.Services
{
    public enum LicenseMessageType
    {
        [LocalizedMessage(Messages.LicenseMessage_LicenseNearExpirationWarning)]
        LicenseNearExpirationWarning,
        [LocalizedMessage(Messages.LicenseMessage_LicenseExpired)]
        LicenseExpired,
        [LocalizedMessage(Messages.LicenseMessage_LicenseInvalid)]
        LicenseInvalid,
        [LocalizedMessage(Messages.LicenseMessage_LicenseNotFound)]
        LicenseNotFound
    }
}
