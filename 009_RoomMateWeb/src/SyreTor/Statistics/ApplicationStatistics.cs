/*
 * Computes display-screen usage counts. Load keeps only the active screens and sets each count
 * from that list, by screen type or by subtype and enabled features. It takes the mobile room
 * count from the mobile screen in the full list. The counts stay zero until Load runs, and each
 * later call replaces them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyreTor.Models;

namespace SyreTor.Statistics
{
    public class ApplicationStatistics
    {
        public int ActiveRoomScreenCount { get; private set; }
        public int ActiveInteractiveRoomScreenCount { get; private set; }
        public int ActiveReceptionScreenCount { get; private set; }
        public int ActiveAreaScreenCount { get; private set; }
        public int ActiveInteractiveAreaScreenCount { get; private set; }
        public int MobileDisplayRoomCount { get; private set; }
        public void Load(IEnumerable<DisplayScreen> screens)
        {
            if (screens == null)
                throw new ArgumentNullException("screens");

            // ToList runs the filter once, so the five counts below don't each enumerate the
            // source again.
            var activeScreens = screens.Where(scr => scr.IsActive).ToList();
            ActiveRoomScreenCount = activeScreens.Count(scr => scr.Type == DisplayScreenType.Room);
            // This counts by runtime subtype, not by Type. A room screen counts as interactive if
            // any one of booking, rescheduling or confirmation is enabled.
            ActiveInteractiveRoomScreenCount = activeScreens.OfType<RoomDisplayScreen>().Count(scr => scr.BookingEnabled || scr.ReschedulingEnabled || scr.ConfirmationEnabled);
            ActiveReceptionScreenCount = activeScreens.Count(scr => scr.Type == DisplayScreenType.Reception);
            ActiveAreaScreenCount = activeScreens.Count(scr => scr.Type == DisplayScreenType.Area);
            ActiveInteractiveAreaScreenCount = activeScreens.OfType<AreaDisplayScreen>().Count(scr => scr.BookingEnabled || scr.ReschedulingEnabled);
            // This searches all screens, inactive ones too. SingleOrDefault gives null when there
            // is no mobile screen, which makes the count zero, and throws
            // InvalidOperationException when there are several.
            var mobileScreen = screens.OfType<MobileDisplayScreen>().SingleOrDefault();
            MobileDisplayRoomCount = mobileScreen == null ? 0 : mobileScreen.IncludedRooms.Count;
        }
    }
}
