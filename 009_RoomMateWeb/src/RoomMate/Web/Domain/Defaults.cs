using System;
using SyreTor.Models;

namespace RoomMate.Web.Domain
{
    public static class Defaults
    {
        /* Define our defaults in one location */

        public static Language Language { get; } = Language.Languages[ 0 ];

        /// <summary>
        /// The server's local zone, so the default follows the host machine's settings.
        /// </summary>
        public static TimeZoneInfo TimeZone { get; } = TimeZoneInfo.Local;
    }
}
