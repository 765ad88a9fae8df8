using System;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange
{
    /// <summary>
    /// Extension methods that provide functionality for <see cref="IRecurrencePatternDefinition">IRecurrencePatternDefinitions</see>.
    /// </summary>
    public static class IRecurrencePatternDefintionExtensions
    {
        public static bool IsUnspecified(this IRecurrencePatternDefinition pattern)
        {
            // * if no frequency (DAILY, WEEKLY, ...) is mentioned, interval is 0
            return pattern.Interval == 0; 
        }

        /// <summary>
        /// Check if given DataTime is an occurrence of the current recurrence pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <param name="start">The date and time.</param>
        /// <returns>True if given date and time is an occurrence of the pattern; false otherwise.</returns>
        public static bool IsOccurrence(this IRecurrencePatternDefinition pattern, DateTimeWithZone start)
        {
            // Builds a new evaluator on every call and uses only the local time of start. A
            // RecurrenceType outside the six handled ones throws InvalidOperationException.
            return GetRecurrenceType(pattern).IsOccurrence(start.LocalTime);
        }

        /// <summary>
        /// Determines if given <see cref="IRecurrencePatternDefinition"/> has the exact same definition as another.
        /// </summary>
        /// <param name="pattern">The pattern to check.</param>
        /// <param name="other">The other <see cref="IRecurrencePatternDefinition"/> to compare with.</param>
        /// <returns>True if they are equal; false otherwise.</returns>
        public static bool HasSameDefinitionAs(this IRecurrencePatternDefinition pattern, IRecurrencePatternDefinition other)
        {
            return AreSameDefinitions(pattern, other);
        }

        /// <summary>
        /// Determine if two <see cref="IRecurrencePatternDefinition"/> objects are identical.
        /// </summary>
        /// <param name="x">The first pattern.</param>
        /// <param name="y">The other pattern.</param>
        /// <returns>True if both have the same recurrency definition; false otherwise.</returns>
        static bool AreSameDefinitions(IRecurrencePatternDefinition x, IRecurrencePatternDefinition y)
        {
            // They are not considered the same if: only one given x or y is null
            if (x == null && y == null) { return true; }
            // Two nulls count as the same definition, but a null never equals a non-null.
            if (x == null) { return false; }
            if (y == null) { return false; }

            // properties
            if (x.IsInfiniteRecurrence != y.IsInfiniteRecurrence) { return false; }
            // Every property takes part in the comparison, including Regenerate.
            if (x.Regenerate != y.Regenerate) { return false; }
            if (x.DayOfMonth != y.DayOfMonth) { return false; }
            if (x.DayOfWeekMask != y.DayOfWeekMask) { return false; }
            if (x.Duration != y.Duration) { return false; }
            if (x.EndTime != y.EndTime) { return false; }
            if (x.Instance != y.Instance) { return false; }
            if (x.Interval != y.Interval) { return false; }
            if (x.MonthOfYear != y.MonthOfYear) { return false; }
            if (x.NumberOfOccurrences != y.NumberOfOccurrences) { return false; }
            if (x.PatternEndDate != y.PatternEndDate) { return false; }
            if (x.PatternStartDate != y.PatternStartDate) { return false; }
            if (x.RecurrenceType != y.RecurrenceType) { return false; }
            if (x.StartTime != y.StartTime) { return false; }

            // no further tests neccesary
            return true;
        }

        /// <summary>
        /// Gets the functional object for the given recurrence type.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns>The functional object.</returns>
        /// <exception cref="InvalidOperationException">If pattern has not a recurrence type.</exception>
        static AbstractRecurrenceType GetRecurrenceType(IRecurrencePatternDefinition pattern)
        {
            switch (pattern.RecurrenceType)
            {
                case RecurrenceType.RecursDaily: return new DailyRecurrenceType(pattern);
                case RecurrenceType.RecursMonthly: return new MonthlyRecurrenceType(pattern);
                case RecurrenceType.RecursMonthNth: return new MonthNthRecurrenceType(pattern);
                case RecurrenceType.RecursWeekly: return new WeeklyRecurrenceType(pattern);
                case RecurrenceType.RecursYearly: return new YearlyRecurrenceType(pattern);
                case RecurrenceType.RecursYearNth: return new YearNthRecurrenceType(pattern);
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Base class with common functional object for recurrence calculations.
        /// </summary>
        abstract class AbstractRecurrenceType
        {
            readonly IRecurrencePatternDefinition _pattern;

            /// <summary>
            /// Determines if given date and time fits the recurrence pattern.
            /// </summary>
            /// <param name="dateTime">The date and time.</param>
            /// <returns>True if the date and time fits the recurrence pattern; false otherwise.</returns>
            protected abstract bool FitsPattern(DateTime dateTime);

            /// <summary>
            /// Gets the current recurrence pattern.
            /// </summary>
            protected IRecurrencePatternDefinition Pattern
            {
                get { return _pattern; }
            }

            /// <summary>
            /// Gets the first day of the week of the current culture.
            /// </summary>
            protected DayOfWeek FirstDayOfWeek
            {
                // The week start follows the current culture. Weekly distances can therefore
                // differ between threads that run under different cultures.
                get { return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek; }
            }

            /// <summary>
            /// Gets the local start date and time of the current pattern.
            /// </summary>
            protected DateTime PatternStartDateAndTime
            {
                get { return Pattern.PatternStartDate.LocalTime.Add(Pattern.StartTime.LocalTime.TimeOfDay); }
            }

            /// <summary>
            /// Constructor of <see cref="AbstractRecurrenceType"/>.
            /// </summary>
            /// <param name="pattern">The recurrence pattern.</param>
            protected AbstractRecurrenceType(IRecurrencePatternDefinition pattern)
            {
                _pattern = pattern;
            }

            /// <summary>
            /// Check if given date and time is in the range between PatternEndDate and PatternStartDate.
            /// End time of range is infinite, if IsInfinite is true.
            /// </summary>
            /// <param name="StartDate">date and time</param>
            /// <returns>True if date and time is within the pattern range; false otherwise.</returns>
            protected bool WithinPattern(DateTime StartDate)
            {
                // A candidate matches only if it is on or after the start and has exactly the
                // pattern's time of day. Any other time never matches.
                var patternStartDate = PatternStartDateAndTime;
                if (StartDate < patternStartDate) { return false; }
                if (StartDate.TimeOfDay != patternStartDate.TimeOfDay) { return false; }

                if (!Pattern.IsInfiniteRecurrence)
                {
                    // The end bound carries the same time of day, so an occurrence on the last day
                    // still counts.
                    var patternEndDate = Pattern.PatternEndDate.LocalTime.Add(Pattern.StartTime.LocalTime.TimeOfDay);
                    if (StartDate > patternEndDate) { return false; }
                }

                return true;
            }

            /// <summary>
            /// Calculates the occurrence for monthly, yearly and nth weekday from a given date.
            /// </summary>
            /// <param name="date">The current date.</param>
            /// <returns>The occurence index.</returns>
            protected int CalculateInstanceFromDate(DateTime date)
            {
                // Recurrence according to the nth weekday type (monthly and yearly nth day)
                // The Pattern is set to Any day

                var anyDay = DaysOfWeek.Sunday | DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday | DaysOfWeek.Saturday;
                // The mask is tested against the exact group masks (every day, weekdays, weekend
                // days) before the single-day rules. A mask that only partly covers a group falls
                // through to the single-day rules.
                if (Pattern.DayOfWeekMask == anyDay)
                {
                    return GetInstanceForAnyDay(date);
                }

                // The Pattern is set to weekday
                var weekDays = DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday;
                if (Pattern.DayOfWeekMask == weekDays)
                {
                    return GetInstanceForWeekDay(date);
                }

                // The Pattern is set to weekend day
                var weekendDays = DaysOfWeek.Sunday | DaysOfWeek.Saturday;
                if (Pattern.DayOfWeekMask == weekendDays)
                {
                    return GetInstanceForWeekendDay(date);
                }

                // The Pattern is set the last occurence day of the month
                if (Pattern.Instance == 5)
                {
                    // For a single day with Instance 5, any date within the month's last seven
                    // days counts as the last one. In a 31-day month, those are days 25 to 31.
                    if (date.AddDays(7).Month != date.Month)
                    {
                        return 5;
                    }
                }

                // The pattern is set to a single day
                var instance = (int)Math.Ceiling((double)date.Day / 7);

                return instance;
            }

            /// <summary>
            /// Returns 1 to 4 for the nth weekend day, 5 for the last one, and -1 for no match.
            /// </summary>
            int GetInstanceForWeekendDay(DateTime date)
            {
                // The Pattern is set to weekend day, but date is not a Saturday or Sunday
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday) { return -1; }

                // The Pattern is set weekend day, last occurence
                if (Pattern.Instance == 5)
                {
                    if (date.DayOfWeek == DayOfWeek.Saturday)
                    {
                        // If Saturday is selected it is also considered as weekend day occurence, so do not match this day
                        if (date.AddDays(1).Month == date.Month)
                        {
                            return -1;
                        }
                    }

                    // A Sunday is the last weekend day when the Saturday six days later falls in
                    // the next month. A Saturday only gets this far when it is the month's last
                    // day.
                    if (date.AddDays(date.DayOfWeek == DayOfWeek.Sunday ? 6 : 7).Month != date.Month)
                    {
                        return 5;
                    }
                }

                // Weekend days are counted from the 1st. If the 1st is a Saturday, the 1st, 2nd,
                // 8th and 9th give 1 to 4, and the 15th gives 5, which is rejected.
                var occurrenceIndex = GetWeekendDayOccurrenceIndex(date);
                if (occurrenceIndex <= 4)
                {
                    return occurrenceIndex;
                }

                return -1;
            }

            int GetInstanceForWeekDay(DateTime date)
            {
                // The Pattern is set to weekdays, but date is a Saturday or Sunday
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) { return -1; }

                // The Pattern is set weekday and last occurence in month
                if (Pattern.Instance == 5)
                {
                    // If Friday is selected it is also considered as the last occurrence in month, so do not match this day
                    int additionalDays = 1;
                    // After a Friday the next weekday is three days later. So a Friday is the last
                    // weekday when the following Monday falls in the next month.
                    if (date.DayOfWeek == DayOfWeek.Friday) { additionalDays = 3; }

                    // Any other weekday is the last one when the next day already belongs to the
                    // next month.
                    if (date.AddDays(additionalDays).Month != date.Month)
                    {
                        return 5;
                    }

                    return -1;
                }

                // Calculate the week number of the date in the month and the start DayOfWeek number of that week
                var weekNumber = date.Day / 7;
                var dayOfWeekNumber = date.Day % 7;

                // Calculate the number of weekend days occured before
                var weekends = weekNumber * 2;
                if (dayOfWeekNumber > 0)
                {
                    // Calculate the last day of the current week
                    var shiftedFirstDayofWeekDate = new DateTime(date.Year, date.Month, dayOfWeekNumber);
                    // The gap is the number of days in the partial block that lie before Monday,
                    // capped at two. If the 1st is a Friday, Monday the 4th gives a gap of 3,
                    // capped to 2, so the 4th is the 2nd weekday.
                    var dayGap = -(GetWeekDayNumber(shiftedFirstDayofWeekDate.DayOfWeek) - shiftedFirstDayofWeekDate.Day);

                    if (dayGap > 0)
                    {
                        // Calculate the number of added weekend days of the week
                        dayGap = Math.Min(2, dayGap);
                        weekends += dayGap;
                    }
                }

                // Calculate the current weekday occurrence
                var occurrenceIndex = date.Day - weekends;

                // The calculated occurrenceIndex could also be 5, but also maximum is 4
                if (occurrenceIndex > 4) { return -1; }

                return occurrenceIndex;
            }

            int GetInstanceForAnyDay(DateTime date)
            {
                // The Pattern is set the last occurrence in month.
                if (Pattern.Instance == 5)
                {
                    // With every day selected, "last" means the last day of the month.
                    if (date.AddDays(1).Month != date.Month)
                    {
                        return 5;
                    }

                    return -1;
                }

                // Day occurrence is maximum 4, use date.Day
                if (date.Day <= 4) { return date.Day; }

                return -1;
            }

            static int GetWeekendDayOccurrenceIndex(DateTime date)
            {
                // can only be called with dates that are Sundays or Saturdays
                if (date.DayOfWeek != DayOfWeek.Sunday && date.DayOfWeek != DayOfWeek.Saturday)
                {
                    throw new ArgumentException("This method cannot only be called with dates that are Saturdays or Sundays.");
                }

                // calculate the number of weekend days since the start of the month
                int occurrence = 0;
                // The count runs from the 1st up to and including the date itself.
                var day = new DateTime(date.Year, date.Month, 1);
                for (; day <= date; day = day.AddDays(1))
                    if (DayExtensions.IsWeekendDay(day.DayOfWeek))
                        occurrence++;
                return occurrence;
            }

            /// <summary>
            /// Calculates the distance in weeks between two dates.
            /// </summary>
            /// <param name="date1">The first date.</param>
            /// <param name="date2">The second date.</param>
            /// <returns>The number of weeks between the two given dates.</returns>
            protected int CalculateWeeklyDistance(DateTime date1, DateTime date2)
            {
                // Both dates are first moved back to the culture's week start. With weeks starting
                // on Sunday, a Saturday and the following Monday are one week apart. Abs makes the
                // argument order irrelevant.
                var weekDistance = GetWeekStartDate(date1).Subtract(GetWeekStartDate(date2));
                return Math.Abs(weekDistance.Days / 7);
            }

            DateTime GetWeekStartDate(DateTime dateTime)
            {
                // Adding 7 keeps the result of the modulo non-negative.
                var deltaDays = ((int)dateTime.DayOfWeek - (int)FirstDayOfWeek + 7) % 7;
                return dateTime.AddDays(-deltaDays);
            }

            /// <summary>
            /// Gets the number of the given DayOfWeek.
            /// </summary>
            /// <param name="dayOfWeek">The day of week.</param>
            /// <returns>The number of the day of the week.</returns>
            protected static int GetWeekDayNumber(DayOfWeek dayOfWeek)
            {
                if (dayOfWeek == DayOfWeek.Sunday) { return 7; } // Because 0 for sunday is not part of the sequence [0..6]
                return (int)dayOfWeek;
            }

            /// <summary>
            /// Determines if a given day of week is defined in the pattern.
            /// </summary>
            /// <param name="dayOfWeek">The day of week.</param>
            /// <returns>True if the given day of week is defined in the pattern; false otherwise.</returns>
            protected bool IsDayOfWeekDefined(DayOfWeek dayOfWeek)
            {
                switch (dayOfWeek)
                {
                    case DayOfWeek.Monday: return ((Pattern.DayOfWeekMask & DaysOfWeek.Monday) == DaysOfWeek.Monday);
                    case DayOfWeek.Tuesday: return ((Pattern.DayOfWeekMask & DaysOfWeek.Tuesday) == DaysOfWeek.Tuesday);
                    case DayOfWeek.Wednesday: return ((Pattern.DayOfWeekMask & DaysOfWeek.Wednesday) == DaysOfWeek.Wednesday);
                    case DayOfWeek.Thursday: return ((Pattern.DayOfWeekMask & DaysOfWeek.Thursday) == DaysOfWeek.Thursday);
                    case DayOfWeek.Friday: return ((Pattern.DayOfWeekMask & DaysOfWeek.Friday) == DaysOfWeek.Friday);
                    case DayOfWeek.Saturday: return ((Pattern.DayOfWeekMask & DaysOfWeek.Saturday) == DaysOfWeek.Saturday);
                    case DayOfWeek.Sunday: return ((Pattern.DayOfWeekMask & DaysOfWeek.Sunday) == DaysOfWeek.Sunday);
                    default: return false;
                }
            }

            /// <summary>
            /// Calculates the distance in month between two dates.
            /// </summary>
            /// <param name="date1">The first date.</param>
            /// <param name="date2">The second date.</param>
            /// <returns>The distance in month.</returns>
            protected static int CalculateMonthlyDistance(DateTime date1, DateTime date2)
            {
                DateTime start = date2;
                DateTime end = date1;
                if (date1 < date2)
                {
                    start = date1;
                    end = date2;
                }

                // if years between given dates are equal, the distance in month is the difference between the current and start month
                if (date1.Year == date2.Year) { return end.Month - start.Month; }

                // if years between given dates are not equal, calculate the distance in month
                var additionalDaysInStartingYear = 12 - start.Month;
                // Example: November of one year to February of the next gives 2 + (12 - 11) + 0 =
                // 3.
                var additionalDaysInEndingYearYear = (end.Year - start.Year - 1) * 12;

                return end.Month + additionalDaysInStartingYear + additionalDaysInEndingYearYear;
            }

            /// <summary>
            /// Determines if a given date and time is an occurrence.
            /// </summary>
            /// <param name="dateTime">The date and time.</param>
            /// <returns>True if given date and time is an occurrence; false otherwise.</returns>
            public bool IsOccurrence(DateTime dateTime)
            {
                // The range and time-of-day check runs before the type-specific rule.
                if (!WithinPattern(dateTime)) { return false; }
                
                return FitsPattern(dateTime);
            }
        }

        /// <summary>
        /// Functional object for daily recurrence calculation.
        /// </summary>
        class DailyRecurrenceType : AbstractRecurrenceType
        {
            public DailyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(DateTime dateTime)
            {
                // WithinPattern has already enforced the same time of day, so Days counts whole
                // days. With Interval 3, the start and every third day after it match.
                if (dateTime.Subtract(this.PatternStartDateAndTime).Days % this.Pattern.Interval != 0) { return false; }
                
                // dateTime fits into the pattern
                return true;
            }
        }

        /// <summary>
        /// Functional object for monthly recurrence calculation.
        /// </summary>
        class MonthlyRecurrenceType : AbstractRecurrenceType
        {
            public MonthlyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(DateTime dateTime)
            {
                if (CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval != 0)
                {
                    return false;
                }

                // A DayOfMonth of 31 means the month's last day, so the 30th matches in 30-day
                // months.
                if (Pattern.DayOfMonth == 31)
                {
                    if (dateTime.AddDays(1).Month != dateTime.Month)
                    {
                        // Pattern.DayOfMonth is set to the last occurence day in the month
                        return true;
                    }
                }

                // If Pattern.DayOfMonth is set to 29 or 30, but it is a short month
                if (Pattern.DayOfMonth == 29 || Pattern.DayOfMonth == 30)
                {
                    // february in a none leap year
                    if (dateTime.Month == 2)
                    {
                        if (dateTime.AddDays(1).Month != dateTime.Month)
                        {
                            return true;
                        }
                    }
                }

                if(dateTime.Day == Pattern.DayOfMonth)
                {
                    // dateTime fits into the pattern
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Functional object for monthly nth recurrence calculation.
        /// </summary>
        class MonthNthRecurrenceType : AbstractRecurrenceType
        {
            public MonthNthRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(DateTime dateTime)
            {
                // The cheap weekday check runs first. Instance matching then relies on the mask
                // groups tested in CalculateInstanceFromDate.
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek)) { return false; }

                if(CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval != 0)
                {
                    return false;
                }

                if(CalculateInstanceFromDate(dateTime) == Pattern.Instance)
                {
                    // dateTime fits into the pattern
                    return true;
                }
                
                return false;
            }
        }

        /// <summary>
        /// Functional object for weekly recurrence calculation.
        /// </summary>
        class WeeklyRecurrenceType : AbstractRecurrenceType
        {
            public WeeklyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(DateTime dateTime)
            {
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek)) { return false; }

                // An Interval of 0 makes every selected weekday match, whatever the distance.
                if(Pattern.Interval == 0)
                {
                    return true;
                }

                if (CalculateWeeklyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval != 0)
                {
                    return false;
                }
                
                // dateTime fits into the pattern
                return true;
            }
        }

        /// <summary>
        /// Functional object for yearly recurrence calculation.
        /// </summary>
        class YearlyRecurrenceType : AbstractRecurrenceType
        {
            public YearlyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(DateTime dateTime)
            {
                // The distance is counted in months to match the Interval's unit, so an Interval
                // of 12 accepts dates whole years after the start.
                if (CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval != 0)
                {
                    return false;
                }

                if (dateTime.Month != Pattern.MonthOfYear) 
                { 
                    return false; 
                }

                if (dateTime.Day != Pattern.DayOfMonth) 
                { 
                    return false; 
                }

                // dateTime fits into the pattern
                return true;
            }
        }

        /// <summary>
        /// Functional object for yearly nth recurrence calculation.
        /// </summary>
        class YearNthRecurrenceType : AbstractRecurrenceType
        {
            public YearNthRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(DateTime dateTime)
            {
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek)) { return false; }

                if (dateTime.Month != Pattern.MonthOfYear) { return false; }

                // Here the Interval is compared with the difference in calendar years, not months.
                if ((dateTime.Year - PatternStartDateAndTime.Year) % Pattern.Interval != 0)
                {
                    return false;
                }

                if (CalculateInstanceFromDate(dateTime) == Pattern.Instance)
                {
                    // dateTime fits into the pattern
                    return true;
                }

                return false;
            }
        }
    }
}
