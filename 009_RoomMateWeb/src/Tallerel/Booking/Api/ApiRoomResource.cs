/*
 * Data shapes for a bookable resource. They cover the resource itself with capacity, timing,
 * attributes and permission level, its category tied to a full location, its table setups, and a
 * weekly opening schema. ApiWeekSchema is the only type with logic: it maps a DayOfWeek to that
 * day's start or end TimeSpan.
 */
using System;
using System.Web;

namespace Tallerel.Booking.Api
{
    /// <summary>
    /// The location is referenced only by LocationId here, whereas ApiResourceCategory embeds the
    /// full ApiLocation.
    /// </summary>
    public class ApiResource : ApiType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ApiResourceType Type { get; set; }
        public ApiResourceCategory Category { get; set; }
        public int LocationId { get; set; }
        public string Description { get; set; }
        public int Capacity { get; set; }
        public int PreMinutes { get; set; }
        public int PostMinutes { get; set; }
        public TimeSpan AvailableTime { get; set; }
        public TimeSpan AvailableBeforeClock { get; set; }
        public ApiWeekSchema WeekSchema { get; set; }
        public string[] Attributes { get; set; }
        public ApiTableSetup[] TableSetups { get; set; }
        public bool IsDeleted { get; set; }
        [System.ComponentModel.Description("Contains the permission level of the authenticated API user account on this resource")]
        public ApiPermissionType PermissionType { get; set; }
        public bool RequiresBookingNote { get; set; }
    }

    public class ApiResourceCategory : ApiType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ApiResourceType Type { get; set; }
        public ApiLocation Location { get; set; }
        public string AccountingCode { get; set; }
    }

    public class ApiTableSetup : ApiType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Deleted { get; set; }
        public string ImagePath { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Holds one start and one end TimeSpan per weekday; the two methods below pick a pair member
    /// by day.
    /// </summary>
    public class ApiWeekSchema : ApiType
    {
        public TimeSpan MondayStart { get; set; }
        public TimeSpan MondayEnd { get; set; }
        public TimeSpan TuesdayStart { get; set; }
        public TimeSpan TuesdayEnd { get; set; }
        public TimeSpan WednesdayStart { get; set; }
        public TimeSpan WednesdayEnd { get; set; }
        public TimeSpan ThursdayStart { get; set; }
        public TimeSpan ThursdayEnd { get; set; }
        public TimeSpan FridayStart { get; set; }
        public TimeSpan FridayEnd { get; set; }
        public TimeSpan SaturdayStart { get; set; }
        public TimeSpan SaturdayEnd { get; set; }
        public TimeSpan SundayStart { get; set; }
        public TimeSpan SundayEnd { get; set; }

        /// <summary>
        /// Each DayOfWeek member has its own case. The default branch is reached only by a value
        /// cast from an integer outside 0–6, such as (DayOfWeek)7, whose message then reads
        /// "7Weekscheme not defined".
        /// </summary>
        public TimeSpan GetStartForDay(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Friday:
                    {
                        return FridayStart;
                    }
                case DayOfWeek.Monday:
                    return MondayStart;
                case DayOfWeek.Saturday:
                    return SaturdayStart;
                case DayOfWeek.Sunday:
                    return SundayStart;
                case DayOfWeek.Thursday:
                    return ThursdayStart;
                case DayOfWeek.Tuesday:
                    return TuesdayStart;
                case DayOfWeek.Wednesday:
                    return WednesdayStart;
                default:
                    throw new Exception(dayOfWeek + "Weekscheme not defined");
            }
        }

        /// <summary>
        /// Mirrors GetStartForDay using the End properties, so calling both with one day gives that
        /// day's window. The same out-of-range values throw.
        /// </summary>
        public TimeSpan GetEndForDay(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Friday:
                    {
                        return FridayEnd;
                    }
                case DayOfWeek.Monday:
                    return MondayEnd;
                case DayOfWeek.Saturday:
                    return SaturdayEnd;
                case DayOfWeek.Sunday:
                    return SundayEnd;
                case DayOfWeek.Thursday:
                    return ThursdayEnd;
                case DayOfWeek.Tuesday:
                    return TuesdayEnd;
                case DayOfWeek.Wednesday:
                    return WednesdayEnd;
                default:
                    throw new Exception(dayOfWeek + "Weekscheme not defined");
            }
        }
    }
}
