/*
 * Builds view models for a weekly schedule. WeekSchemaViewModel starts with seven day entries that
 * share one default start and end, and takes day names Monday first. It also maps the current day
 * in a given time zone to an index into that Monday-first order. WeekSchemaDayContainer derives
 * all-day, active and display-text values from a day's start and end.
 */
using System;
using SyreTor.Localization;

namespace SyreTor.ViewData
{
    public class WeekSchemaViewModel
    {
        #region Values

        public string[] DayNames = new string[7];
        public WeekSchemaDayContainer[] DaySchemas = new WeekSchemaDayContainer[7];

        #endregion

        public WeekSchemaViewModel()
        {
            var start = TimeExtensions.ParseTallerelTime(0);
            var end = TimeExtensions.ParseTallerelTime(2359);
            for (int dayOfWeek = 0; dayOfWeek < 7; dayOfWeek++)
            {
                DaySchemas[dayOfWeek] = new WeekSchemaDayContainer
                {
                    Start = start,
                    End = end
                };
            }
        }

        #region public methods

        public void InitializeData(Func<Labels, string> localizer)
        {
            var dayNames = new[]
            {
                localizer(Labels.Monday),
                localizer(Labels.Tuesday),
                localizer(Labels.Wednesday),
                localizer(Labels.Thursday),
                localizer(Labels.Friday),
                localizer(Labels.Saturday),
                localizer(Labels.Sunday)
            };

            InitializeData(dayNames);
        }

        public void InitializeData(string[] dayNames)
        {
            // Stores the passed array reference as is.
            this.DayNames = dayNames;
        }

        public int GetToDayIndex(TimeZoneInfo timeZoneInfo)
        {
            DateTime now = Tallerel.SystemTime.DateTimeNow(timeZoneInfo);
            int index = now.DayOfWeek.IntValue();

            return MapToLocalIndex(index);
        }

        #endregion

        private int MapToLocalIndex(int dayOfWeek)
        {
            // Shifts by one and wraps 0 to 6. If the input counts Sunday as 0, Sunday maps to 6
            // and Monday to 0, which matches the Monday-first day names.
            dayOfWeek = dayOfWeek - 1;

            if (dayOfWeek < 0)
            {
                dayOfWeek = 6;
            }

            return dayOfWeek;
        }
    }

    public class TableSetup
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public string Description { get; set; }

        public bool Deleted { get; set; }

        public string ImagePath { get; set; }
    }

    public class WeekSchemaDayContainer
    {
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
        /// <summary>
        /// Needs a midnight start and an end after 23:30, e.g. 00:00 to 23:45 is all day but 00:00
        /// to 23:30 is not.
        /// </summary>
        public bool AllDay { get { return Start == TimeSpan.Zero && End > new TimeSpan(23, 30, 0);  } }

        /// <summary>
        /// A day whose end is zero counts as inactive.
        /// </summary>
        public bool Active => End > TimeSpan.Zero;

        /// <summary>
        /// Both times are added to DateTime's default date and formatted as short times in the
        /// current culture.
        /// </summary>
        public string ToWeekPeriod => new DateTime().Date.Add(Start).ToShortTimeString() + " - " + new DateTime().Date.Add(End).ToShortTimeString();
    }
}
