/*
 * Maps a display screen type to the matching licence held on a ScreenLicensing object.
 */
using SyreTor.Services;
using SyreTor.Models;
using System;

namespace SyreTor.Services
{
    public static class LicenseExtensions
    {
        /// <summary>
        /// Room, Reception, Area and Mobile each return their own property; for example, Mobile
        /// yields MobileScreenLicense. Any other value, such as an integer cast to the enum, throws
        /// ArgumentOutOfRangeException naming the type parameter.
        /// </summary>
        public static ScreenTypeLicence GetLicenseByScreenType(this ScreenLicensing screenLicensing, DisplayScreenType type)
        {
            if (type == DisplayScreenType.Room)
            {
                return screenLicensing.RoomScreenLicense;
            }
            else if (type == DisplayScreenType.Reception)
            {
                return screenLicensing.ReceptionScreenLicense;
            }
            else if (type == DisplayScreenType.Area)
            {
                return screenLicensing.AreaScreenLicense;
            }
            else if (type == DisplayScreenType.Mobile)
            {
                return screenLicensing.MobileScreenLicense;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
