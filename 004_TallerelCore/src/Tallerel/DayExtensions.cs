using System;

namespace Tallerel
{
    public static class DayExtensions
    {
        /// <summary>Whether the day is a Saturday or a Sunday.</summary>
        public static bool IsWeekendDay(this DayOfWeek day)
        {
            // Only Saturday and Sunday count, whatever the culture's week.
            return day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;
        }
    }
}
