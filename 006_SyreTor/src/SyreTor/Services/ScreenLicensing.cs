/*
 * Groups the licenses for room, reception, area and mobile screens behind read-only properties.
 * IsTrial treats the whole set as a trial only when none of the four has a positive license count.
 */
using SyreTor.Services;


namespace SyreTor.Services
{
    public class ScreenLicensing
    {
        private readonly ScreenTypeLicence _roomScreenLicense;
        private readonly ScreenTypeLicence _receptionScreenLicense;
        private readonly ScreenTypeLicence _areaScreenLicense;
        private readonly ScreenTypeLicence _mobileScreenLicense;

        public ScreenTypeLicence RoomScreenLicense
        {
            get { return _roomScreenLicense; }
        }
        public ScreenTypeLicence ReceptionScreenLicense
        {
            get { return _receptionScreenLicense; }
        }
        public ScreenTypeLicence AreaScreenLicense
        {
            get { return _areaScreenLicense; }
        }
        public ScreenTypeLicence MobileScreenLicense
        {
            get { return _mobileScreenLicense; }
        }

        public bool IsTrial
        {
            // One licensed screen type is enough to make the set non-trial. Because the
            // constructor does not check for null, a null license only shows up as an exception
            // here.
            get { return RoomScreenLicense.IsTrial && ReceptionScreenLicense.IsTrial && AreaScreenLicense.IsTrial && MobileScreenLicense.IsTrial; }
        }

        /// <summary>
        /// Arguments are stored in the order room, reception, area, mobile. All four share one
        /// type, so passing two in the wrong order still compiles.
        /// </summary>
        public ScreenLicensing(ScreenTypeLicence roomScreenLicense, ScreenTypeLicence receptionScreenLicense, ScreenTypeLicence areaScreenLicense, ScreenTypeLicence mobileScreenLicense)
        {
            _roomScreenLicense = roomScreenLicense;
            _receptionScreenLicense = receptionScreenLicense;
            _areaScreenLicense = areaScreenLicense;
            _mobileScreenLicense = mobileScreenLicense;
        }
}
}
