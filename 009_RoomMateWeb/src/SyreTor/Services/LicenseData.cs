/*
 * Reads license values from an XML license file and turns license message types into localized
 * text. Load never lets a read or parse failure escape: it logs the error and returns a
 * LicenseData whose fields keep their defaults, or whatever was set before the failure. It reports
 * through the out status whether the file was found and whether parsing finished. Field lookups go
 * through small helpers that return an empty string for anything missing, and the parse helpers
 * turn empty or malformed text into 0 or false.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SyreTor.Localization;

namespace SyreTor.Services
{
    public class LicenseDataLoadStatus
    {
        public bool IsLicenseFileFound { get; set; }

        public bool IsLicenseFileValid { get; set; }
    }

    public class LicenseData
    {
        #region Properties

        public string CustomerName { get; set; } = "";

        public DateTime Expiration { get; set; } = DateTime.MinValue;

        public int MaxReceptionScreens { get; set; }

        public int MaxRoomScreens { get; set; }

        public int MaxAreaScreens { get; set; }

        public int MaxInteractiveAreaScreens { get; set; }

        public int MaxRoomsOnMobileDisplay { get; set; }
        public bool ScreenInteractivityModule { get; set; }

        #endregion

        public static LicenseData Load(string licenseFilePath, out LicenseDataLoadStatus loadStatus)
        {
            // The defaults are an empty customer name, DateTime.MinValue expiration and zero
            // counts, which make the license expired and every display type trial.
            var license = new LicenseData();
            loadStatus = new LicenseDataLoadStatus();

            try
            {
                
                if (!File.Exists(licenseFilePath))
                {
                    loadStatus.IsLicenseFileFound = false;
                    Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_203, "License not found at " + licenseFilePath);
                    return license;
                }

                string xml = File.ReadAllText(licenseFilePath);
                // Found is set as soon as the file is read, so a later parse failure reports found
                // but not valid.
                loadStatus.IsLicenseFileFound = true;


                XElement licenseRootElement = XDocument.Parse(xml).Root;

                // A document without a root returns defaults with the valid flag still false.
                if (licenseRootElement == null)
                {
                    return license;
                }

                license.CustomerName = licenseRootElement.Element("User")?.Element("Name")?.Value ?? string.Empty;

                license.Expiration = GetExpiration(licenseRootElement);

                // Missing or unparseable fields become 0 without making the license invalid.
                license.MaxReceptionScreens = ParseIntField(FindCustomDataField(licenseRootElement, nameof(license.MaxReceptionScreens)));
                license.MaxRoomScreens = ParseIntField(FindCustomDataField(licenseRootElement, nameof(license.MaxRoomScreens)));
                license.MaxAreaScreens = ParseIntField(FindCustomDataField(licenseRootElement, nameof(license.MaxAreaScreens)));
                license.MaxInteractiveAreaScreens = ParseIntField(FindCustomDataField(licenseRootElement, nameof(license.MaxInteractiveAreaScreens)));
                license.MaxRoomsOnMobileDisplay = ParseIntField(FindCustomDataField(licenseRootElement, nameof(license.MaxRoomsOnMobileDisplay)));
                license.ScreenInteractivityModule = ParseBoolField(FindModulesField(licenseRootElement, nameof(license.ScreenInteractivityModule)));

                // Reached only after every field was read without an exception.
                loadStatus.IsLicenseFileValid = true;
            }
            catch (Exception ex)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_204, "License load failure.", ex);
            }

            return license;
        }

        private static DateTime GetExpiration(XContainer root)
        {
            string expirationValue = root.Element("ExpirationDate")?.Value;

            // An absent or unreadable date gives DateTime.MinValue, which IsExpired treats as
            // expired. Parsing follows the current culture, and any time part is dropped.
            if (!DateTime.TryParse(expirationValue, out var expiration))
            {
                return DateTime.MinValue;
            }

            return expiration.Date;
        }

        private static int ParseIntField(string text)
        {
            return int.TryParse(text, out int value) ? value : 0;
        }

        private static bool ParseBoolField(string text)
        {
            // Only text that bool.TryParse reads as true gives true; empty or other text gives
            // false.
            return bool.TryParse(text, out bool value) && value;
        }

        private static string FindCustomDataField(XContainer root, string name)
        {
            var customData = root.Element("CustomData")?.Elements("Item");

            if (customData == null)
            {
                return string.Empty;
            }

            foreach (var item in customData)
            {
                // Keys match property names ignoring case, and the first matching item wins. For
                // example, an Item with Key maxroomscreens and Value 5 gives "5" for
                // MaxRoomScreens.
                if (string.Equals(item.Element("Key")?.Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Element("Value")?.Value ?? string.Empty;
                }
            }

            return string.Empty;
        }

        private static string FindModulesField(XContainer root, string name)
        {
            var modules = root.Element("Modules")?.Elements("Module");

            if (modules == null)
            {
                return string.Empty;
            }

            foreach (var module in modules)
            {
                // Modules match on their Name element, in the same case-insensitive, first-match
                // way as custom data.
                if (string.Equals(module.Element("Name")?.Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return module.Element("Value")?.Value ?? string.Empty;
                }
            }

            return string.Empty;
        }
    }

    public static class LicenseMessageTypeExtentions
    {
        public static string GetLocalizedMessage(this LicenseMessageType messageType, params object[] args)
        {
            // Each argument is converted to a string with Convert.ToString before it is passed to
            // the localizer.
            return
                Localizer.Localize(messageType.GetLocalizationEnum(), args.Select(a => Convert.ToString(a)).ToArray());
        }

        private static Messages GetLocalizationEnum(this LicenseMessageType messageType)
        {
            // Reads the LocalizedMessageAttribute declared on the enum member; a member without
            // one throws ArgumentOutOfRangeException.
            var attr =
                (LocalizedMessageAttribute)
                typeof(LicenseMessageType).GetMember(messageType.ToString())[0].GetCustomAttributes(
                    typeof(LocalizedMessageAttribute), false).SingleOrDefault();
            if (attr == null)
            {
                throw new ArgumentOutOfRangeException("messageType");
            }
            return attr.Message;
        }
    }
}
