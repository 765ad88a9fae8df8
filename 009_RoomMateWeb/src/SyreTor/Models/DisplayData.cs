/*
 * Response shapes that pair a screen's ScreenInfo with either its display items or one status
 * entry per room.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using SyreTor.Localization;

namespace SyreTor.Models
{
    public class DisplayData
    {
        public ScreenInfo ScreenInfo { get; set; }

        public IEnumerable<DisplayItem> Items { get; set; }

    }

    public class DisplayStatusData 
    {
        public ScreenInfo ScreenInfo { get; set; }

        public IEnumerable<RoomStatus> Items { get; set; }

    }
}
