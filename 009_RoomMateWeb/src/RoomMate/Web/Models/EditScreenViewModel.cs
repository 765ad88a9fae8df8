/*
 * Shared base for the screen edit forms, holding the display, language, time zone, format and
 * sleep-hour settings that both screen models copy to and from their domain objects. Its option
 * lists for time zones, date formats, time formats and sleeping hours are built lazily on first
 * read and cached in private fields for the life of the instance. The date and time format lists
 * are filled together by one method, so reading either fills both, and their example text depends
 * on TimeZoneId at that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Tallerel;
using SyreTor.Commons.Utils;
using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Helpers;
using FeatureToggle.Core;
using FeatureToggle;
using RoomMate.Web.FeatureToggles;
using System.Web.Mvc;

namespace RoomMate.Web.Models
{
    public abstract class EditScreenViewModel
    {
        private string _timeZoneId;
        private List<SelectListItem> _sleepingHours;
        private Dictionary<string, string> _timeZoneInfoList;
        private Dictionary<string, string> _dateFormatList;
        private Dictionary<string, string> _timeFormatList;

        public int Id { get; set; }
        public string AlternativeMeetingTitle { get; set; }
        public string AlternativeMeetingOwner { get; set; }
        public IFeatureToggle NightTime { get; set; }
        
        [LocalizedLabel(Labels.SleepStart)]
        [LocalizedHelp(Helps.SleepingHoursInfo)]
        public string SleepStart { get; set; }

        [LocalizedLabel(Labels.SleepEnd)]
        [LocalizedHelp(Helps.SleepingHoursInfo)]
        public string SleepEnd { get; set; }

        public List<SelectListItem> SleepingHours
        {
            get
            {
                // Built once on first read and cached; later reads return the same list.
                if (_sleepingHours == null)
                {
                    PopulateSleepingHours();
                }
                return _sleepingHours;
            }
        }
        
        [LocalizedLabel(Labels.HideTitle)]
        [LocalizedHelp(Helps.HideTitle)]
        public bool HideTitle { get; set; }

        [LocalizedLabel(Labels.HideOwner)]
        [LocalizedHelp(Helps.HideOwner)]
        public bool HideOwner { get; set; }

        [LanguageSelectListProvider]
        [LocalizedLabel(Labels.Language)]
        [LocalizedHelp(Helps.Language)]
        public int LanguageId { get; set; }

        [LocalizedLabel(Labels.ShowLogo)]
        [LocalizedHelp(Helps.DisplayLogo)]
        public bool ShowLogo { get; set; }

        [LogoSelectListProvider]
        [LocalizedHelp(Helps.DisplayLogo)]
        public string Logo { get; set; }

        [DisplayName("Enable LED lights")]
        public bool EnableFrameColor { get; set; }

        [DisplayName("LED intensity")]
        public int FrameColorIntensity { get; set; }

        [LocalizedLabel(Labels.BackgroundImage)]
        [LocalizedHelp(Helps.BackgroundImage)]
        public bool ShowBackgroundImage { get; set; }

        [LogoSelectListProvider]
        [LocalizedLabel(Labels.BackgroundImage)]
        [LocalizedHelp(Helps.BackgroundImage)]
        public string BackgroundImage { get; set; }

        [DisplayName("Background image fit")]
        public string BackgroundImageFit { get; set; }

        [LocalizedLabel(Labels.BackgroundColor)]
        [LocalizedHelp(Helps.BackgroundColor)]
        public bool ShowBackgroundColor { get; set; }

        [LocalizedLabel(Labels.Color)]
        [LocalizedHelp(Helps.BackgroundColor)]
        public string BackgroundColor { get; set; }

        [DisplayName("Font color")]
        public bool ShowFontColor { get; set; }

        [DisplayName("Font color")]
        public string FontColor { get; set; }

        /// <summary>
        /// Holds design and subdesign combined; the screen models split it with
        /// DesignSubdesignParser when saving.
        /// </summary>
        [LocalizedLabel(Labels.Color)]
        [LocalizedHelp(Helps.Design)]
        public string Style { get; set; }

        [RequiredLocalized]
        [LocalizedLabel(Labels.TimeZone)]
        [LocalizedHelp(Helps.TimeZone)]
        public string TimeZoneId
        {
            get
            {
                // Only the getter rewrites the value: the exact string Coordinated Universal Time
                // reads back as UTC, and any other value, null included, passes through unchanged.
                return _timeZoneId == "Coordinated Universal Time" ? "UTC" : _timeZoneId;
            }
            set
            {
                _timeZoneId = value;
            }
        }

        [RequiredLocalized]
        [LocalizedLabel(Labels.ShortDateFormat)]
        [LocalizedHelp(Helps.DateFormat)]
        public string DateFormat { get; set; }

        [RequiredLocalized]
        [LocalizedLabel(Labels.LongTimeFormat)]
        [LocalizedHelp(Helps.TimeFormat)]
        public string TimeFormat { get; set; }

        public string CustomStyle { get; set; }

        public IEnumerable<SelectListItem> Styles { get; set; }

        /// <summary>
        /// Builds a new DesignStyle from the current Style and CustomStyle on every read, so it
        /// reflects later changes to either.
        /// </summary>
        public DesignStyle DesignStyle
        {
            get { return new DesignStyle(this.Style, this.CustomStyle); }
        }

        public List<Language> Languages { get; set; }

        public Dictionary<string, string> TimeZoneInfoList
        {
            get
            {
                if (_timeZoneInfoList == null)
                {
                    // The first entry maps an empty key to empty text, giving a blank choice ahead
                    // of the system zones, which follow in the order ToOrderedTimeZoneList
                    // returns, keyed by id with the display name as text.
                    _timeZoneInfoList = new Dictionary<string, string>();
                    _timeZoneInfoList.Add(string.Empty, string.Empty);
                    foreach (var timeZone in TimeZoneInfo.GetSystemTimeZones().ToList().ToOrderedTimeZoneList())
                    {
                        _timeZoneInfoList.Add(timeZone.Id, timeZone.DisplayName);
                    }
                }
                return _timeZoneInfoList;
            }
            
        }

        /// <summary>
        /// Filling is shared with TimeFormatList, so whichever list is read first pays for both.
        /// </summary>
        public Dictionary<string, string> DateFormatList
        {
            get
            {
                if (_dateFormatList == null)
                {
                    FillDateTimeFormats();
                }
                return _dateFormatList;
            }
        }

        public Dictionary<string, string> TimeFormatList
        {
            get
            {
                if (_timeFormatList == null)
                {
                    FillDateTimeFormats();
                }
                return _timeFormatList;
            }
        }


        /// <summary>
        /// Fills both format dictionaries from every specific culture on the machine, keyed by
        /// pattern and valued with the pattern plus a live example, then rebuilds each dictionary
        /// in order of its display text.
        /// </summary>
        private void FillDateTimeFormats()
        {
            if (_dateFormatList == null)
            {
                _dateFormatList = new Dictionary<string, string>();
            }
            if (_timeFormatList == null)
            {
                _timeFormatList = new Dictionary<string, string>();
            }
            // Examples use the current time in the chosen zone, or in the server's local zone
            // while TimeZoneId is null or empty.
            var baseTime = SystemTime.DateTimeNow(string.IsNullOrEmpty(TimeZoneId) ? TimeZoneInfo.Local : TimeZoneInfoHelper.FindSystemTimeZoneById(TimeZoneId));
            foreach (var cultureInfo in CultureInfo.GetCultures(CultureTypes.SpecificCultures).Where(c => !c.IsNeutralCulture).ToList())
            {
                var shortDatePattern = cultureInfo.DateTimeFormat.ShortDatePattern;
                // Seconds are cut from both time patterns, e.g. HH:mm:ss becomes HH:mm and H.mm.ss
                // becomes H.mm, so cultures that differ only in seconds share one entry.
                var shortTimePattern = cultureInfo.DateTimeFormat.ShortTimePattern.Replace(":ss", "").Replace(".ss", "");
                var longDatePattern = cultureInfo.DateTimeFormat.LongDatePattern;
                var longTimePattern = cultureInfo.DateTimeFormat.LongTimePattern.Replace(":ss", "").Replace(".ss", "");
                // Date examples go through a provider that CultureBuilder builds from en-US and
                // this culture's patterns; the time examples below pass no provider, so they
                // follow the thread's current culture.
                var formatProvider = CultureBuilder.BuildFrom("en-US", shortDatePattern, longDatePattern, shortTimePattern, longTimePattern);
                // Display text is the pattern followed by the example in brackets, e.g.
                // HH:mm(14:30) for a time.
                var shortDateExample = string.Format("{1}({0})", baseTime.ToString(shortDatePattern, formatProvider), shortDatePattern);
                var shortTimeExample = string.Format("{1}({0})", baseTime.ToString(shortTimePattern), shortTimePattern);
                var longDateExample = string.Format("{1}({0})", baseTime.ToString(longDatePattern, formatProvider), longDatePattern);
                var longTimeExample = string.Format("{1}({0})", baseTime.ToString(longTimePattern), longTimePattern);

                // The first culture to yield a pattern wins and later duplicates are skipped,
                // which also keeps Add from throwing on an existing key; patterns with a quote are
                // left out by IsSupportedFormat.
                if (!_dateFormatList.ContainsKey(shortDatePattern) && IsSupportedFormat(shortDatePattern))
                {
                    _dateFormatList.Add(shortDatePattern, shortDateExample);
                }

                if (!_dateFormatList.ContainsKey(longDatePattern) && IsSupportedFormat(longDatePattern))
                {
                    _dateFormatList.Add(longDatePattern, longDateExample);
                }

                if (!_timeFormatList.ContainsKey(shortTimePattern) && IsSupportedFormat(shortTimePattern))
                {
                    _timeFormatList.Add(shortTimePattern, shortTimeExample);
                }

                if (!_timeFormatList.ContainsKey(longTimePattern) && IsSupportedFormat(longTimePattern))
                {
                    _timeFormatList.Add(longTimePattern, longTimeExample);
                }
            }

            // Sorts the pairs by display text with the default culture-aware string comparison;
            // since that text starts with the pattern, the order is in effect by pattern.
            List<KeyValuePair<string, string>> myList = new List<KeyValuePair<string, string>>(_dateFormatList);

            myList.Sort((KeyValuePair<string, string> firstPair, KeyValuePair<string, string> nextPair) =>
            {
                return firstPair.Value.CompareTo(nextPair.Value);
            }
            );
            // A fresh dictionary is filled in sorted order and replaces the one built above.
            _dateFormatList = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in myList)
            {
                _dateFormatList.Add(pair.Key, pair.Value);
            }

            List<KeyValuePair<string, string>> timeList = new List<KeyValuePair<string, string>>(_timeFormatList);

            timeList.Sort((KeyValuePair<string, string> firstPair, KeyValuePair<string, string> nextPair) =>
            {
                return firstPair.Value.CompareTo(nextPair.Value);
            }
            );

            _timeFormatList = new Dictionary<string, string>();
            foreach (var pair in timeList)
            {
                _timeFormatList.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Produces 25 entries: None first, whose value the screen models map to null on save, then
        /// the hours 01 to 24 as two-digit text, padded with a leading zero below 10.
        /// </summary>
        private void PopulateSleepingHours()
        {
            _sleepingHours = new List<SelectListItem>();
            _sleepingHours.Add(new SelectListItem
            {
                Text = "None",
                Value = "None"
            });
            for (int i = 1; i <= 24; i++)
            {
                if (i <= 9)
                {
                    _sleepingHours.Add(new SelectListItem
                    {
                        Text = "0" + i.ToString(),
                        Value = "0" + i.ToString()
                    });
                }
                else
                {
                    _sleepingHours.Add(new SelectListItem
                    {
                        Text = i.ToString(),
                        Value = i.ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Rejects any pattern containing a single quote, meaning one with quoted literal text, and
        /// is applied to date and time patterns alike.
        /// </summary>
        private bool IsSupportedFormat(string currentShortDateFormat)
        {
            //NOTE: parsing with quotes (like '''' ) is not predictable so we don't support it at all
            return !currentShortDateFormat.Contains("'");
        }
    }
}
