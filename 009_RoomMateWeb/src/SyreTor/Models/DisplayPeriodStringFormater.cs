/*
 * Produces the period text shown for a booking on a given day, plus a flag saying whether
 * remaining time should be shown. A single-day period shows its time range, or the localized
 * all-day text when it covers midnight to at least 23:45. A multi-day period shows text based on
 * which of its days matches now's date: start time to end of day on the first, all day in between,
 * and start of day to end time on the last. Everything is computed once in the constructor.
 */
using System;
using System.Globalization;
using Tallerel.Localization;
using SyreTor.Localization;

namespace SyreTor.Models
{
    public class DisplayPeriodStringFormater
    {
        private const string PeriodFormat = "{0} - {1}";
        public string PeriodString { get; private set; }
        /// <summary>
        /// False when the text is a multi-day first day or middle day; true in every other case,
        /// including single-day periods.
        /// </summary>
        public bool ShowRemainingTime { get; private set; }

        public DisplayPeriodStringFormater(CultureInfo culture, DateTimeRangeWithZone period, DateTime now)
        {
            PeriodString = GetVisiblePeriodString(culture, period, now);
        }

        private void FormatAmPm()
        {
            PeriodString = PeriodString.Replace("A", "a").Replace("P", "p").Replace("M", "m")
                .Replace("- p", "-  p").Replace(" p", "p").Replace("- a", "-  a").Replace(" a", "a");
        }
        private string GetVisiblePeriodString(CultureInfo culture, DateTimeRangeWithZone period, DateTime now)
        {
            // Reset before formatting; only the multi-day first-day and middle-day branches clear
            // it.
            ShowRemainingTime = true;
            if (!period.SpansDays())
            {
                return GetSingleDayFormat(period, culture);
            }

            return GetMultiDayFormat(culture, period, ref now, Localizer.CreateLocalizer(culture.Name));
        }
        private string GetMultiDayFormat(CultureInfo culture, DateTimeRangeWithZone period, ref DateTime now, ILocalizer localizer)
        {
            var periodDisplayName = "";
            var dayList = period.GetDayList();
            // If now's date is not among the days, the text stays empty. On the second day of a
            // two-day period, index 1 equals Count - 1, so the last-day format is used.
            for (var day = 0; day < dayList.Count; day++)
            {
                if (dayList[day].Equals(now.Date))
                {
                    if (day == 0)
                    {
                        periodDisplayName = GetFirstDayFormat(period, culture);
                        ShowRemainingTime = false;
                    }
                    else if (day == dayList.Count - 1)
                    {
                        periodDisplayName = GetLastDayFormat(period, culture);
                    }
                    else
                    {
                        periodDisplayName = GetAllDayFormat(localizer);
                        ShowRemainingTime = false;
                    }
                }
            }
            return periodDisplayName;
        }
        private string GetSingleDayFormat(DateTimeRangeWithZone period, CultureInfo culture)
        {
            // A start of exactly midnight and an end of 23:45 or later count as all day:
            // 00:00-23:59 gives the all-day text, while 00:00-23:30 shows the times.
            if (period.Start.Hour == 0 && period.Start.Minute == 0 && period.Start.Second == 0 && 
                period.End.Hour == 23 && period.End.Minute >= 45)
            {
                return GetAllDayFormat(Localizer.CreateLocalizer(culture.Name));
            }
            return period.ToJustTimeString(culture);
        }
        private string GetAllDayFormat(ILocalizer localizer)
        {
            return localizer.Localize(ScreenTexts.AllDay.AsLocalizable());
        }
        private string GetLastDayFormat(DateTimeRangeWithZone period, CultureInfo culture)
        {
            return String.Format(PeriodFormat, GetLastDayStartFormat(period, culture), period.ToJustEndTimeString(culture));
        }
        private string GetFirstDayFormat(DateTimeRangeWithZone period, CultureInfo culture)
        {
            return String.Format(PeriodFormat, period.ToJustStartTimeString(culture), GetFirstDayEndFormat(period, culture));
        }

        private static string GetLastDayStartFormat(DateTimeRangeWithZone period, CultureInfo culture)
        {
            // A range from midnight of the end day to the end is built only to format its start,
            // which is the start of the last day.
            return new DateTimeRangeWithZone(period.End.StartOfDay(), period.End, period.TimeZoneInfo).ToJustStartTimeString(culture);
        }

        private static string GetFirstDayEndFormat(DateTimeRangeWithZone period, CultureInfo culture)
        {
            // A range covering the whole first day is built only to format its end.
            return new DateTimeRangeWithZone(period.Start.StartOfDay(), period.Start.EndOfDay(), period.TimeZoneInfo).ToJustEndTimeString(culture);
        }
    }
}
