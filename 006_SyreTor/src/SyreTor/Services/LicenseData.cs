/*
 * Holds the customer, identity, expiry, per-item limits and module flags read from a license file.
 * Load reads the file text, parses it as an OpenLicenseFile, fills a LicenseData through LoadFrom,
 * and then reads the ValidationKey element straight from the XML, recording each stage in a
 * LicenseDataLoadStatus. LoadFrom copies values only when the file validates, so an invalid file
 * yields an object holding just the constructor defaults. Failures inside Load's try block are
 * logged rather than thrown.
 */
using OpenLicense.LicenseFile;
using Tallerel.IO;
using Tallerel.Logging.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SyreTor.Services
{
    public class LicenseData
    {
        public string ValidationKey { get; set; }
        public MelnoLia.IdentityType IdentityType { get; set; }
        public string Identity { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAccountNumber { get; set; }
        public DateTime Expiration { get; set; }
        public int MaxActiveUsers { get; set; }
        public int MaxRooms { get; set; }
        public int MaxCatering { get; set; }
        public int MaxEquipments { get; set; }
        public int MaxTotalResources { get; set; }
        public int MaxReceptionScreens { get; set; }
        public int MaxRoomScreens { get; set; }
        public int MaxAreaScreens { get; set; }
        public int MaxInteractiveAreaScreens { get; set; }
        public int MaxRoomsOnMobileDisplay { get; set; }
        public bool ScreenInteractivityModule { get; set; }
        public bool OutlookBookingModule { get; set; }
        public bool UserImportModule { get; set; }
        public bool DataExportModule { get; set; }
        public bool StatisticReportModule { get; set; }

        /// <summary>
        /// The defaults stand for an absent or invalid license: empty strings, a normal identity
        /// type, an expiry of DateTime.MinValue, zero for every limit and false for every module.
        /// </summary>
        public LicenseData()
        {
            CustomerName = "";
            CustomerAccountNumber = "";
            IdentityType = MelnoLia.IdentityType.NormalLicense;
            Identity = "";
            Expiration = DateTime.MinValue;
        }

        /// <summary>
        /// The out status starts all false, and each flag is set only when its stage succeeds, so
        /// callers can tell a missing file from an unreadable or invalid one.
        /// </summary>
        public static LicenseData Load(string pathToLicenseFile, out LicenseDataLoadStatus loadStatus)
        {
            var licenseData = new LicenseData();
            loadStatus = new LicenseDataLoadStatus();
            try
            {
                using (var read = new FilePath(pathToLicenseFile).OpenRead())
                {
                    // The whole text is kept because it is parsed twice, once by OpenLicenseFile
                    // and once as plain XML for the key.
                    var encrypted = new StreamReader(read).ReadToEnd();
                    // This is set right after reading, so a later parse failure leaves Found true
                    // while Loaded stays false.
                    loadStatus.IsLicenseFileFound = true;
                    var file = OpenLicenseFile.LoadFromString(encrypted);
                    // Validity is only recorded here and loading continues either way; LoadFrom
                    // validates again and skips the fields if validation fails.
                    loadStatus.IsLicenseFileValid = file.Validate();
                    licenseData = LoadFrom(file);
                    // If the root has no ValidationKey element, this throws into the general
                    // catch. Because licenseData has already been replaced, the returned object
                    // keeps the parsed fields while Loaded stays false.
                    licenseData.ValidationKey = XDocument.Parse(encrypted).Root.Element("ValidationKey").Value;
                    loadStatus.IsLicenseFileLoaded = true;
                }
            }
            catch (FileNotFoundException ex)
            {
                // Only a missing file reaches this handler. Other I/O or parse errors go to the
                // general catch and leave Found as it was.
                loadStatus.IsLicenseFileFound = false;
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_203, "License not found at " + pathToLicenseFile, ex);
            }
            catch (Exception e)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_204, "License load failure: " + e);
            }
            // After a failure, this is either the default object or the parsed one, if parsing got
            // past LoadFrom.
            return licenseData;
        }

        /// <summary>
        /// A file that fails Validate gives a default LicenseData, not null.
        /// </summary>
        public static LicenseData LoadFrom(OpenLicenseFile licenseFile)
        {
            var licenseData = new LicenseData();
            if (licenseFile.Validate())
            {
                // A missing name or account number becomes an empty string.
                licenseData.CustomerName = licenseFile.User.Name ?? string.Empty;
                licenseData.CustomerAccountNumber = licenseFile.ReadCustomProperty<string>("CustomerAccountNumber") ?? string.Empty;
                // Only the date part of the expiry is kept and the time of day is dropped.
                licenseData.Expiration = licenseFile.ExpirationDate.Date;
                var identity = licenseFile.User.Identity ?? string.Empty;
                if (!string.IsNullOrEmpty(identity))
                {
                    // The identity is split as Type=Value, e.g. "ServerLicense=abc" gives
                    // ServerLicense and "abc". An unknown type name makes Enum.Parse throw, text
                    // without '=' throws on index 1, and anything after a second '=' is dropped.
                    var identityParts = identity.Split('=');
                    licenseData.IdentityType = (MelnoLia.IdentityType)Enum.Parse(typeof(MelnoLia.IdentityType), identityParts[0]);
                    licenseData.Identity = identityParts[1];
                }
                licenseData.MaxActiveUsers = licenseFile.ReadCustomProperty<int>("MaxActiveUsers");
                licenseData.MaxRooms = licenseFile.ReadCustomProperty<int>("MaxRooms");
                licenseData.MaxCatering = licenseFile.ReadCustomProperty<int>("MaxCatering");
                licenseData.MaxEquipments = licenseFile.ReadCustomProperty<int>("MaxEquipments");
                licenseData.MaxTotalResources = licenseFile.ReadCustomProperty<int>("MaxTotalResources");
                // A total of zero is replaced by rooms plus catering plus equipment, summed as
                // long and capped at int.MaxValue. For example, 10 + 5 + 3 gives 18, and three
                // int.MaxValue limits give int.MaxValue instead of overflowing.
                if (licenseData.MaxTotalResources == 0)
                {
                    long maxTotalResources = licenseData.MaxCatering + (long)licenseData.MaxRooms + licenseData.MaxEquipments;
                    licenseData.MaxTotalResources = (int)Math.Min(maxTotalResources, int.MaxValue);
                }
                licenseData.MaxReceptionScreens = licenseFile.ReadCustomProperty<int>("MaxReceptionScreens");
                licenseData.MaxRoomScreens = licenseFile.ReadCustomProperty<int>("MaxRoomScreens");
                licenseData.MaxAreaScreens = licenseFile.ReadCustomProperty<int>("MaxAreaScreens");
                licenseData.MaxInteractiveAreaScreens = licenseFile.ReadCustomProperty<int>("MaxInteractiveAreaScreens");
                licenseData.MaxRoomsOnMobileDisplay = licenseFile.ReadCustomProperty<int>("MaxRoomsOnMobileDisplay");

                // Module flags come from the file's module check, not from custom properties.
                licenseData.OutlookBookingModule = licenseFile.IsModuleEnabled("OutlookBookingModule");
                licenseData.UserImportModule = licenseFile.IsModuleEnabled("UserImportModule");
                licenseData.DataExportModule = licenseFile.IsModuleEnabled("DataExportModule");
                licenseData.StatisticReportModule = licenseFile.IsModuleEnabled("StatisticReportModule");
                licenseData.ScreenInteractivityModule = licenseFile.IsModuleEnabled("ScreenInteractivityModule");
            }
            return licenseData;
        }
    }
}
