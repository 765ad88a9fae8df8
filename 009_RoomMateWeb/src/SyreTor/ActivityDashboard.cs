/*
 * Computes how much of a date range falls inside a daily working window, leaving out Saturdays and
 * Sundays when the range spans several dates. It also defines the data bag the activity dashboard
 * reports for each display and room. Working-hour bounds arrive as integers such as 830 or 1700;
 * GetTimeArray splits them into hour and minute, and GetWeekendlessDuration then chooses between a
 * one-date intersection and a per-day sum. The same class turns named fixed periods into a start
 * and end date string covering whole calendar months. Durations holds one per-day slice and its
 * length while the sum is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SyreTor
{
    /// <summary>
    /// Per display and room figures: action counts, plus booked, available and average room time
    /// kept in three forms (double hours, TimeSpan and preformatted string). GetTotalMinutes is the
    /// only member that computes anything; the rest are plain settable values.
    /// </summary>
    public class DisplayDashboardData
    {
        public int DisplayId { get; set; }
        public String DisplayName { get; set; }
        public String AppointmentId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string RoomName { get; set; }
        public int DisplayConfirmCount { get; set; }
        public int DisplayCancelCount { get; set; }
        public int DisplayRescheduleCount { get; set; }
        public int DisplayEndCount { get; set; }
        public int DisplayBookCount { get; set; }
        public double RoomBookedHours { get; set; }
        public double RoomAvailableHours { get; set; }
        public double RoomAverageHours { get; set; }
        public TimeSpan RoomBookedTimeSpan { get; set; }
        public TimeSpan RoomAvailableTimeSpan { get; set; }
        public TimeSpan RoomAverageTimeSpan { get; set; }
        public string RoomBookedString { get; set; }
        public string RoomAvailableString { get; set; }
        public string RoomAverageString { get; set; }
        public int AppointmentCount { get; set; }
        public double Usage { get; set; }

        /// <summary>
        /// The working-hour arguments use the digit form described at GetTimeArray. The result
        /// covers StartTime to EndTime and is counted as GetWeekendlessDuration describes.
        /// </summary>
        public double GetTotalMinutes(int workingHoursStart, int workingHoursEnd) => RangeDurationCalculator.GetWeekendlessDuration(StartTime, EndTime, workingHoursStart, workingHoursEnd);
    }

    /// <summary>
    /// Stateless helpers with nothing cached. The methods that read DateTime.Now give results that
    /// depend on the local clock at call time.
    /// </summary>
    public static class RangeDurationCalculator
    {
        // WorkingHours should be converted to integer format - before passing into the function
        public static double GetWeekendlessDuration(DateTime rangeStart, DateTime rangeEnd, int workingHoursStartParts, int workingHoursEndParts)
        {
            // Converting to a string lets GetTimeArray split by digit count: 830 becomes "830" and
            // then hour 8, minute 30.
            var workingHoursStartArray = GetTimeArray(workingHoursStartParts.ToString());
            var workingHoursEndArray = GetTimeArray(workingHoursEndParts.ToString());

            int workingHoursStart = workingHoursStartArray[0]; 
            int workingHoursEnd = workingHoursEndArray[0];
            // The second element feeds the minute argument of every DateTime built below, whatever
            // the variable name says. Seconds are always 0.
            int workingSecondsStart = workingHoursStartArray[1];
            int workingSecondsEnd = workingHoursEndArray[1];

            // IsSingleDayRange is true when start and end lie on different calendar dates. That
            // case takes the per-day sum, and a range within one date takes the intersection path.
            if (IsSingleDayRange(rangeStart, rangeEnd))
                return GetWeekendlessDurationMultiDate(rangeStart, rangeEnd, workingHoursStart, workingSecondsStart, workingHoursEnd, workingSecondsEnd);

            return GetWeekendlessDurationSingleDate(rangeStart,rangeEnd,workingHoursStart,workingSecondsStart, workingHoursEnd, workingSecondsEnd);
        }   

        /// <summary>
        /// Only the Date parts are compared, so 23:59 and 00:01 of the next day count as different
        /// dates.
        /// </summary>
        public static bool IsSingleDayRange(DateTime rangeStart, DateTime rangeEnd) => rangeStart.Date != rangeEnd.Date;

        /// <summary>
        /// Builds the working window on rangeStart's date and returns the length of its overlap
        /// with the input range, in whatever unit DateTimeRange.Duration reports. It returns 0 when
        /// IntersectRange yields null. Example with 900 and 1700: a range from 08:00 to 10:00
        /// overlaps the window from 09:00 to 10:00.
        /// </summary>
        public static double GetWeekendlessDurationSingleDate (DateTime rangeStart, DateTime rangeEnd, int workingHoursStart, int workingSecondsStart, int workingHoursEnd, int workingSecondsEnd)
        {
            var inputDateRange = new DateTimeRange(rangeStart, rangeEnd);
            var workingHoursRangeStart = new DateTime(rangeStart.Year, rangeStart.Month, rangeStart.Day, workingHoursStart, workingSecondsStart, 0);
            var workingHoursRangeEnd = new DateTime(rangeStart.Year, rangeStart.Month, rangeStart.Day, workingHoursEnd, workingSecondsEnd, 0);
            var workingHoursRange = new DateTimeRange(workingHoursRangeStart, workingHoursRangeEnd);

            var intersectedDateTimeRange = DateTimeRangeExtensions.IntersectRange(inputDateRange, workingHoursRange);
            if (intersectedDateTimeRange != null)
            {
                return intersectedDateTimeRange.Duration;
            }

            return 0;
        }

        /// <summary>
        /// Walks each day that GetDayList yields and skips Saturdays and Sundays. On the first date
        /// the window start is clipped to rangeStart, on the last date the window end is clipped to
        /// rangeEnd, and dates in between count in full. The minutes of each positive slice are
        /// summed. Example with 900 and 1700: Monday 10:00 to Tuesday 11:00 gives 420 + 120 = 540,
        /// provided both dates are in the day list.
        /// </summary>
        public static double GetWeekendlessDurationMultiDate (DateTime rangeStart, DateTime rangeEnd, int workingHoursStart, int workingSecondsStart, int workingHoursEnd, int workingSecondsEnd)
        {
            List<Durations> durations = new List<Durations>();

            foreach(var day in new DateTimeRange(rangeStart, rangeEnd).GetDayList())
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                {
                    if(day.Date == rangeStart.Date)
                    {
                        var rangeStartCopy = rangeStart;
                        var newObj = new DateTime(day.Year, day.Month, day.Day, workingHoursStart, workingSecondsStart, 0);
                        // Takes the later of the real start and the window opening. A range
                        // starting after closing gives a negative slice, which is dropped below.
                        if (rangeStartCopy > newObj)
                            newObj = rangeStartCopy;

                        Durations durationsFirst = new Durations();
                        durationsFirst.Range = new DateTimeRange(newObj, new DateTime(day.Year, day.Month, day.Day, workingHoursEnd, workingSecondsEnd, 0));
                        durationsFirst.Duration = (durationsFirst.Range.End - durationsFirst.Range.Start).TotalMinutes;
                        // Zero or negative slices are not added, so they can never reduce the
                        // total. The same rule applies to the last-date and middle-date branches.
                        if (durationsFirst.Duration > 0)
                            durations.Add(durationsFirst);
                    }
                    else if(day.Date == rangeEnd.Date)
                    {
                        var rangeEndCopy = rangeEnd;
                        var newObj = new DateTime(day.Year, day.Month, day.Day, workingHoursEnd, workingSecondsEnd, 0);
                        // Takes the earlier of the real end and the window closing.
                        if (rangeEndCopy < newObj)
                            newObj = rangeEndCopy;

                        Durations durationsLast = new Durations();
                        durationsLast.Range = new DateTimeRange(new DateTime(day.Year, day.Month, day.Day, workingHoursStart, workingSecondsStart, 0), newObj);
                        durationsLast.Duration = (durationsLast.Range.End - durationsLast.Range.Start).TotalMinutes;
                        if (durationsLast.Duration > 0)
                            durations.Add(durationsLast);
                    }
                    else
                    {
                        Durations durations1 = new Durations();
                        durations1.Range = new DateTimeRange(new DateTime(day.Year, day.Month, day.Day, workingHoursStart, workingSecondsStart, 0), new DateTime(day.Year, day.Month, day.Day, workingHoursEnd, workingSecondsEnd, 0));
                        durations1.Duration = (durations1.Range.End - durations1.Range.Start).TotalMinutes;
                        if (durations1.Duration > 0)
                            durations.Add(durations1);
                    }
                }
            }

            // Every element is a non-null Durations added above. An empty list, such as a range
            // covering only a weekend, sums to 0.
            return durations.Where(o => o != null).Sum(o => o.Duration);
        }

        /// <summary>
        /// Returns the length of the working day in fractional hours, using today's date only so
        /// the two times can be subtracted. For 830 and 1700: 17:00 − 08:30 = 8.5. An end earlier
        /// than the start gives a negative value.
        /// </summary>
        public static double GetDurationDecimal(int workingHoursStartParts, int workingHoursEndParts)
        {
            var workingHoursStartArray = GetTimeArray(workingHoursStartParts.ToString());
            var workingHoursEndArray = GetTimeArray(workingHoursEndParts.ToString());

            int workingHoursStart = workingHoursStartArray[0];
            int workingHoursEnd = workingHoursEndArray[0];
            int workingSecondsStart = workingHoursStartArray[1];
            int workingSecondsEnd = workingHoursEndArray[1];

            DateTime start = DateTime.Now;
            DateTime end = start;
            start = new DateTime(start.Year, start.Month, start.Day, workingHoursStart, workingSecondsStart, 0);
            end = new DateTime(end.Year, end.Month, end.Day, workingHoursEnd, workingSecondsEnd, 0);
            return (end - start).TotalHours;
        }

        /// <summary>
        /// Splits a digit string into [hour, minute] by its length: "0" gives [0,0], "45" gives
        /// [0,45], "930" gives [9,30] and "1730" gives [17,30]. A single digit other than "0" makes
        /// Substring(1, 2) throw, and non-numeric text makes Int32.Parse throw.
        /// </summary>
        public static int[] GetTimeArray(string time)
        {
            int[] times = new int[2];
            if (time == "0")
            {
                return times;
            }
            else if (time.Length == 2)
            {
                times[1] = Int32.Parse(time);
                return times;
            }
            
            int hours = Int32.Parse(time.Substring(0, 1));
            int seconds = Int32.Parse(time.Substring(1, 2));
            // The three-digit split above has already run and is replaced here for four-digit
            // input.
            if (time.Length == 4)
            {
                hours = Int32.Parse(time.Substring(0, 2));
                seconds = Int32.Parse(time.Substring(2, 2));
            }
            times[0] = hours;
            times[1] = seconds;
            return times;
        }
        /// <summary>
        /// Maps the six Fixed names to "year/month/day year/month/day" spanning whole months
        /// relative to the current month, with no zero padding. Any other input, including an
        /// unknown Fixed name, is returned unchanged. Last periods end with the previous month and
        /// Next periods start with the current one. FixedLast3Months runs from the first day three
        /// months back to the last day of last month. FixedNext3Months runs from the first of this
        /// month to the end of the month after next.
        /// </summary>
        public static string GetRangeString(string paramsRange)
        {
            if (paramsRange.StartsWith("Fixed"))
            {
                if (paramsRange == "FixedLast3Months")
                {
                    var firstStartDay = FirstDayOfMonthFromDateTime(DateTime.Now.AddMonths(-3));
                    var firstEndDay = LastDayOfMonthFromDateTime(DateTime.Now.AddMonths(-1));
                    return string.Format("{0}/{1}/{2} {3}/{4}/{5}", firstStartDay.Year, firstStartDay.Month, firstStartDay.Day, firstEndDay.Year, firstEndDay.Month, firstEndDay.Day);   
                }
                else if (paramsRange == "FixedNext3Months")
                {
                    var firstStartDay = FirstDayOfMonthFromDateTime(DateTime.Now);
                    var firstEndDay = LastDayOfMonthFromDateTime(DateTime.Now.AddMonths(2));
                    return string.Format("{0}/{1}/{2} {3}/{4}/{5}", firstStartDay.Year, firstStartDay.Month, firstStartDay.Day, firstEndDay.Year, firstEndDay.Month, firstEndDay.Day);  
                }
                else if (paramsRange == "FixedLast6Months")
                {
                    var firstStartDay = FirstDayOfMonthFromDateTime(DateTime.Now.AddMonths(-6));
                    var firstEndDay = LastDayOfMonthFromDateTime(DateTime.Now.AddMonths(-1));
                    return string.Format("{0}/{1}/{2} {3}/{4}/{5}", firstStartDay.Year, firstStartDay.Month, firstStartDay.Day, firstEndDay.Year, firstEndDay.Month, firstEndDay.Day);  
                }
                else if (paramsRange == "FixedNext6Months")
                {
                    var firstStartDay = FirstDayOfMonthFromDateTime(DateTime.Now);
                    var firstEndDay = LastDayOfMonthFromDateTime(DateTime.Now.AddMonths(5));
                    return string.Format("{0}/{1}/{2} {3}/{4}/{5}", firstStartDay.Year, firstStartDay.Month, firstStartDay.Day, firstEndDay.Year, firstEndDay.Month, firstEndDay.Day);  
                }
                else if (paramsRange == "FixedLastYear")
                {
                    var firstStartDay = FirstDayOfMonthFromDateTime(DateTime.Now.AddMonths(-12));
                    var firstEndDay = LastDayOfMonthFromDateTime(DateTime.Now.AddMonths(-1));
                    return string.Format("{0}/{1}/{2} {3}/{4}/{5}", firstStartDay.Year, firstStartDay.Month, firstStartDay.Day, firstEndDay.Year, firstEndDay.Month, firstEndDay.Day);  
                }
                else if (paramsRange == "FixedNextYear")
                {
                    var firstStartDay = FirstDayOfMonthFromDateTime(DateTime.Now);
                    var firstEndDay = LastDayOfMonthFromDateTime(DateTime.Now.AddMonths(11));
                    return string.Format("{0}/{1}/{2} {3}/{4}/{5}", firstStartDay.Year, firstStartDay.Month, firstStartDay.Day, firstEndDay.Year, firstEndDay.Month, firstEndDay.Day);  
                }
            }
            return paramsRange;
        }
        private static DateTime FirstDayOfMonthFromDateTime(DateTime dateTime)
        {
            return new DateTime(dateTime.Year,dateTime.Month,1);
        }

        /// <summary>
        /// Adding one month to the first of the month and stepping back one day gives the month's
        /// last date, for 28-, 29-, 30- and 31-day months alike.
        /// </summary>
        private static DateTime LastDayOfMonthFromDateTime(DateTime dateTime)
        {
            DateTime firstDayOfTheMonth = new DateTime(dateTime.Year, dateTime.Month, 1);
            return firstDayOfTheMonth.AddMonths(1).AddDays(-1);
        }
    }

    /// <summary>
    /// One weekday slice from the per-day sum: its clipped range and that range's length in
    /// minutes.
    /// </summary>
    public class Durations
    {
        public double Duration { get; set; }
        public DateTimeRange Range { get; set; }

        public override string ToString()
        {
            // Renders as the minutes, a colon, then the range's own string form.
            return Duration + ":" + Range;
        }
    }
}
