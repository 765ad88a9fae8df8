namespace SyreTor.Models
{
    /// <summary>
    /// Numbers follow declaration order from Free 0 to NoUpcoming 10. New states belong at the end
    /// so existing values stay the same.
    /// </summary>
    public enum DisplayMeetingType
    {
        Free,
        FreeAllDay,
        Busy,
        Future,
        BusyHidden,
        FutureHidden,
        /// <summary>
        /// Current State : no meeting
        /// Upcoming Event: ExternalBooking
        /// </summary>
        Unavailable,
        /// <summary>
        /// Current State : external booking
        /// Upcoming Event: no meeting
        /// </summary>
        UnavailableNow,
        Closed,
        ClosedAllDay,
        NoUpcoming
    }
}
