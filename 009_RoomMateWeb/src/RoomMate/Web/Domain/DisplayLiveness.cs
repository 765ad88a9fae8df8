/*
 * Derives whether a display is live from its last access time. A display that was never accessed
 * is not live, and one past a positive idle threshold is idle.
 */
using System;

using SyreTor;

namespace RoomMate.Web.Domain
{
    public class DisplayLiveness
    {
        public DateTime LastAccessedTime { get; set; }

        public bool IsIdle => Constants.PollWarningAfterIdleMinutes > 0 && MinutesSinceLastPoll > Constants.PollWarningAfterIdleMinutes;

        /// <summary>
        /// Truncated toward zero against local DateTime.Now; with a 10-minute threshold, 10.9
        /// minutes gives 10 and is not idle.
        /// </summary>
        public int MinutesSinceLastPoll => LastAccessedTime == DateTime.MinValue ? 0 : (int)(DateTime.Now - LastAccessedTime).TotalMinutes;

        public bool IsLive => HasBeenAccessed && !IsIdle;

        public bool HasBeenAccessed => LastAccessedTime != DateTime.MinValue;
    }
}
