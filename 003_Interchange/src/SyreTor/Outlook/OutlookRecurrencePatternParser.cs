/*
 * Turns an Outlook-style RecurrenceDescriptor into the engine's Recurrence. CreatePatternFrom
 * checks the fields its RecurrenceType needs and builds the matching pattern object, and
 * ParseRecurrence adds a first occurrence and an end condition. The first occurrence starts at
 * PatternStartDate's date plus StartTime's time of day and lasts Duration minutes. The end is a
 * far-future time for infinite series when these are allowed, the PatternEndDate when no
 * occurrence count is given, and otherwise the occurrence count. Bad field values raise
 * ArgumentException, and unlisted recurrence types raise NotSupportedException.
 */
using System;
using QuabeLio.Descriptors;
using SyreTor.Models.Recurrency;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Outlook
{
    public class OutlookRecurrencePatternParser
    {
        public Recurrence ParseRecurrence(RecurrenceDescriptor pattern)
        {
            // Infinite ends are not allowed here, so an infinite pattern falls through to the
            // occurrence-count branch.
            return ParseRecurrence(pattern, false);
        }

        public Recurrence ParseRecurrence(RecurrenceDescriptor pattern, bool allowInfiteRecurrence)
        {
            var recurrencePattern = CreatePatternFrom(pattern);

            // Takes only the time of day from StartTime; for example, a 09:30 StartTime with a
            // Duration of 45 gives a first occurrence from 09:30 to 10:15 on the pattern's start
            // date.
            var startDate = pattern.PatternStartDate.GetDate().Add(pattern.StartTime.LocalTime.TimeOfDay);
            var endDate = startDate.AddMinutes(pattern.Duration);

            var originalOccurrence = new OccurenceTemplate(
                new DateTimeRangeWithZone(startDate, endDate)
                    .ToLocalRange());

            // Both flags must be true; an infinite pattern with the flag off drops to the
            // count-based end below.
            if (pattern.IsInfiniteRecurrence & allowInfiteRecurrence)
            {
                // Stopping one day below DateTime.MaxValue leaves room to convert into the
                // pattern's zone and add a time of day without leaving the DateTime range.
                var endOfTime = DateTimeWithZone.FromUtc(
                    DateTime.SpecifyKind(DateTime.MaxValue.AddDays(-1), DateTimeKind.Utc),
                    pattern.PatternStartDate.TimeZone);

                var endTime = endOfTime.GetDate().Add(pattern.StartTime.LocalTime.TimeOfDay);
                return new Recurrence(originalOccurrence, recurrencePattern, endTime.LocalTime);
            }

            // A zero or negative count on a finite series means the series ends by date, so
            // PatternEndDate's local time bounds it.
            if (pattern.NumberOfOccurrences <= 0
                && !pattern.IsInfiniteRecurrence)
            {
                return new Recurrence(originalOccurrence,
                    recurrencePattern, pattern.PatternEndDate.LocalTime);
            }

            // Reached for a positive count, and for an infinite series when infinite ends are not
            // allowed.
            return new Recurrence(originalOccurrence,
                recurrencePattern, pattern.NumberOfOccurrences);
        }

        RecurrencePattern CreatePatternFrom(RecurrenceDescriptor pattern)
        {
            switch (pattern.RecurrenceType)
            {
                case RecurrenceType.RecursDaily:

                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    return new DailyRecurrencePattern(pattern.Interval);

                case RecurrenceType.RecursMonthly:

                    // According to the MSDN double specification:
                    // http://msdn.microsoft.com/en-us/library/office/ff869165(v=exchg.140).aspx#sectPatternProperties
                    // The DayOfMonth attribute can be a value greater than 31,
                    // but it is not officially supported. Thus we have a guard to limit it to 31.
                    if (pattern.DayOfMonth == 0
                        || pattern.DayOfMonth > 31)
                    {
                        throw new ArgumentException();
                    }

                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    return new MonthlyRecurrencePattern(pattern.DayOfMonth, pattern.Interval);

                case RecurrenceType.RecursMonthNth:

                    // Instance must be from 1 to 5 and is cast directly to IntervalPeriod.
                    if (pattern.Instance <= 0 || pattern.Instance > 5)
                    {
                        throw new ArgumentException();
                    }

                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    // DayOfWeekMask must name one day, or a combination that GetSelectedDay
                    // accepts as a day kind.
                    return new MonthlyNthRecurrencePattern(
                        (IntervalPeriod)pattern.Instance,
                        GetSelectedDay(pattern.DayOfWeekMask),
                        pattern.Interval);

                case RecurrenceType.RecursWeekly:

                    const DaysOfWeek weekdays = DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday;
                    // Monday to Friday with an interval of one or less becomes a weekday pattern
                    // before the interval check, so an Interval of 0 is accepted only in this
                    // case.
                    if (pattern.DayOfWeekMask == weekdays && pattern.Interval <= 1)
                    {
                        return new DailyWeekdayRecurrencePattern();
                    }

                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    var daysOfWeek = GetSelectedDays(pattern.DayOfWeekMask);
                    return new WeeklyRecurrencePattern(pattern.Interval, daysOfWeek);


                case RecurrenceType.RecursYearly:


                    if (pattern.MonthOfYear < 1 || pattern.MonthOfYear > 12)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.DayOfMonth < 1 || pattern.DayOfMonth > 31)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.Interval < 1
                        && (pattern.Interval % 12) != 0)
                    {
                        throw new ArgumentException();
                    }

                    // Interval counts months and is divided by 12 with integer division: 12 gives
                    // every year and 24 every second year.
                    return new YearlyRecurrencePattern(
                        pattern.MonthOfYear, pattern.DayOfMonth, pattern.Interval / 12);

                case RecurrenceType.RecursYearNth:

                    if (pattern.Instance < 1 || pattern.Instance > 5)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.MonthOfYear < 1 || pattern.MonthOfYear > 12)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    // Unlike the yearly case, Interval is passed on unchanged here.
                    return new YearlyNthRecurrencePattern(
                        (IntervalPeriod)pattern.Instance,
                        GetSelectedDay(pattern.DayOfWeekMask),
                        pattern.MonthOfYear, pattern.Interval);

                default:
                    throw new NotSupportedException(pattern.RecurrenceType + " is not supported");
            }
        }

        /// <summary>
        /// Maps each flag to its own selection field, so any mix of days, including none, is kept.
        /// </summary>
        DaysOfWeekSelection GetSelectedDays(DaysOfWeek daysOfWeek)
        {
            return new DaysOfWeekSelection
            {
                MondaySelected = daysOfWeek.HasFlag(DaysOfWeek.Monday),
                TuesdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Tuesday),
                WednesdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Wednesday),
                ThursdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Thursday),
                FridaySelected = daysOfWeek.HasFlag(DaysOfWeek.Friday),
                SaturdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Saturday),
                SundaySelected = daysOfWeek.HasFlag(DaysOfWeek.Sunday)
            };
        }

        /// <summary>
        /// First tries the mask as a single weekday; when ToDayOfWeek rejects it, tries ToDayKind,
        /// and if that also fails throws one ArgumentException that covers both cases.
        /// </summary>
        private DaySelection GetSelectedDay(DaysOfWeek daysOfWeek)
        {
            try
            {
                return new DaySelection(daysOfWeek.ToDayOfWeek());
            }
            catch (ArgumentException)
            {
                try
                {
                    return new DaySelection(daysOfWeek.ToDayKind());
                }
                catch (ArgumentException)
                {
                    throw new ArgumentException("Expected a single day or a DayKind");
                }
            }
        }
    }
}
