/*
 * Records how far LicenseData.Load got: whether the file was found, fully loaded and valid.
 */
namespace SyreTor.Services
{
    public class LicenseDataLoadStatus
    {
        public bool IsLicenseFileFound { get; set; }
        public bool IsLicenseFileLoaded { get; set; }
        public bool IsLicenseFileValid { get; set; }
    }
}
