/*
 * Meeting data as cached for a room display, and its conversion into the items a screen shows.
 * EventModelSorter orders meetings by UTC start, then by meeting place.
 * DisplayItemBuilderLocalization bundles the culture, the local time and zone, the room
 * description and a localizer built once for that culture. EventModelToDisplayItem turns a
 * meeting, or a free, closed, no-upcoming or unavailable period, into a DisplayItem through one
 * shared Create step. Each conversion reads SystemTime.UtcNow itself, so items made at different
 * moments can classify the same period differently.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Tallerel;
using Tallerel.Localization;
using SyreTor.Localization;
using RoomMate.Web.Domain;

namespace SyreTor.Models
{
    // One meeting of a room as AppointmentCache.ToEventModel stores it (JSON) in the display cache.
    public class EventModel
    {
        public string Id { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string MeetingId { get; set; }
        public string Title { get; set; }
        public DateTimeRangeWithZone Period { get; set; }
        public DateTimeRangeWithZone ReservationPeriod { get; set; }
        public DateTimeRangeWithZone AlternateReservationPeriod { get; set; }
        public string Owner { get; set; }
        public string OwnerEmail { get; set; }
        public string OwnerPhone { get; set; }
        public string OwnerMobile { get; set; }
        public string Contact { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string ContactMobile { get; set; }
        public string MeetingType { get; set; }
        public int Participants { get; set; }
        public bool ShowOnInfoScreen { get; set; }
        public string AlternativeOwner { get; set; }
        public string AlternativeTitle { get; set; }
        public string MeetingPlace { get; set; }
        public string Direction { get; set; }
        public int ResourceId { get; set; }
        public int BookingPreMinutes { get; set; }
        public int BookingPostMinutes { get; set; }
        public int ResourcePreMinutes { get; set; }
        public int ResourcePostMinutes { get; set; }
        public bool IsInConfirmationPhase { get; set; }
        public bool IsConfirmed { get; set; }
        public int RemainingConfirmationSeconds { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsLocked { get; set; }
        public DateTime? ConfirmTime { get; set; }
    }

    public class EventModelSorter : IComparer<EventModel>
    {
        public int Compare(EventModel x, EventModel y)
        {
            var byStart = x.Period.StartUtc.CompareTo(y.Period.StartUtc);
            // Meetings that start together fall back to a culture-aware comparison of
            // MeetingPlace, where null sorts before any text; a null Period throws.
            return byStart != 0 ? byStart : string.Compare(x.MeetingPlace, y.MeetingPlace, StringComparison.CurrentCulture);
        }
    }

    // What DisplayItemBuilder needs to word and time the items of one screen.
    public class DisplayItemBuilderLocalization
    {
        private readonly ILocalizer _localizer;

        public DisplayItemBuilderLocalization(CultureInfo culture, DateTime localNow, TimeZoneInfo timeZone, RoomDescription roomDescription)
        {
            Culture = culture;
            LocalNow = localNow;
            TimeZoneInfo = timeZone;
            RoomDescription = roomDescription;
            // Built once, so every Localize call on this object uses the same culture.
            _localizer = Localizer.CreateLocalizer(culture);
        }

        public CultureInfo Culture { get; }
        public DateTime LocalNow { get; }
        public TimeZoneInfo TimeZoneInfo { get; }
        public RoomDescription RoomDescription { get; }

        public string Localize(ScreenTexts text) => _localizer.Localize(text.AsLocalizable());
    }

    public static class EventModelToDisplayItem
    {
        public static DisplayItem ToDisplayItem(this EventModel e, DisplayItemBuilderLocalization localization)
        {
            // The clock is read once so that started, past and minute counts agree; Create reads
            // it again for the time left.
            var utcNow = SystemTime.UtcNow();
            var started = e.Period.StartUtc <= utcNow;
            var hidden = !e.ShowOnInfoScreen;
            // Started and not shown on info screens gives BusyHidden; not yet started and shown
            // gives Future, and likewise for the other two cases.
            var item = Create(e.Period, started ? (hidden ? DisplayMeetingType.BusyHidden : DisplayMeetingType.Busy) : (hidden ? DisplayMeetingType.FutureHidden : DisplayMeetingType.Future), e.Title, localization);
            // Overrides Create's Current: Past once the end is reached, checked before started, so
            // a finished meeting never counts as Current.
            item.DateTimeType = (e.Period.EndUtc <= utcNow ? DateTimeType.Past : started ? DateTimeType.Current : DateTimeType.Future).ToString();
            item.MeetingId = e.MeetingId;
            item.RoomId = e.ResourceId.ToString();
            item.MeetingPlace = e.MeetingPlace;
            item.Direction = e.Direction;
            item.Owner = e.Owner ?? string.Empty;
            item.OwnerEmail = e.OwnerEmail ?? string.Empty;
            item.OwnerPhone = e.OwnerPhone ?? string.Empty;
            item.OwnerMobile = e.OwnerMobile ?? string.Empty;
            item.Contact = e.Contact ?? string.Empty;
            item.ContactEmail = e.ContactEmail ?? string.Empty;
            item.ContactPhone = e.ContactPhone ?? string.Empty;
            item.ContactMobile = e.ContactMobile ?? string.Empty;
            item.MeetingType = e.MeetingType ?? string.Empty;
            item.Participants = e.Participants.ToString();
            item.IsPrivate = e.IsPrivate;
            item.IsLocked = e.IsLocked;
            // Only a meeting still in its confirmation phase and not yet confirmed asks for
            // confirmation.
            item.NeedsConfirmation = e.IsInConfirmationPhase && !e.IsConfirmed;
            item.RemainingConfirmationSeconds = e.RemainingConfirmationSeconds;
            item.OriginalPeriod = e.Period.ToJustTimeString(localization.Culture);
            // Only meetings with a reservation period get its formatted string.
            if (e.ReservationPeriod != null)
                item.ReservationPeriod = new DisplayPeriodStringFormater(localization.Culture, e.ReservationPeriod, localization.LocalNow).PeriodString;
            // Minutes past are truncated: 90.7 minutes in gives 90.
            item.MinutesPast = started ? (int)(utcNow - e.Period.StartUtc).TotalMinutes : 0;
            // Minutes to start round up: 2.1 minutes away gives 3 and 20 seconds away gives 1, so
            // a meeting not yet started never shows 0.
            item.MinutesToStart = started ? 0 : (int)Math.Ceiling((e.Period.StartUtc - utcNow).TotalMinutes);
            return item;
        }

        /// <summary>
        /// The four status factories that follow differ only in meeting type and localized title.
        /// </summary>
        public static DisplayItem GetAvailableUntilEvent(DateTimeRangeWithZone period, DisplayItemBuilderLocalization localization) =>
            Create(period, DisplayMeetingType.Free, localization.Localize(ScreenTexts.Available), localization);

        public static DisplayItem GetAvailableAllDayEvent(DateTimeRangeWithZone period, DisplayItemBuilderLocalization localization) =>
            Create(period, DisplayMeetingType.FreeAllDay, localization.Localize(ScreenTexts.AvailableForTheRestOfTheDay), localization);

        public static DisplayItem GetClosedEvent(DateTimeRangeWithZone period, DisplayItemBuilderLocalization localization) =>
            Create(period, DisplayMeetingType.Closed, localization.Localize(ScreenTexts.Closed), localization);

        public static DisplayItem GetClosedAllDayEvent(DateTimeRangeWithZone period, DisplayItemBuilderLocalization localization) =>
            Create(period, DisplayMeetingType.ClosedAllDay, localization.Localize(ScreenTexts.ClosedForTheRestOfTheDay), localization);

        public static DisplayItem GetNoUpcomingEvent(DateTimeRangeWithZone period, DisplayItemBuilderLocalization localization)
        {
            var item = Create(period, DisplayMeetingType.NoUpcoming, localization.Localize(ScreenTexts.NoUpcomingMeetings), localization);
            // Future replaces the Current that Create set.
            item.DateTimeType = DateTimeType.Future.ToString();
            item.Period = string.Empty; // no time of its own: the builder then offers the free time until the end of the day
            return item;
        }

        public static DisplayItem GetUnavailableEvent(DateTimeRangeWithZone period, string roomName, DisplayItemBuilderLocalization localization)
        {
            var item = Create(period, DisplayMeetingType.Unavailable, localization.Localize(ScreenTexts.Unavailable), localization);
            item.MeetingPlace = roomName;
            // Only the start is checked, so an unavailable period is Current or Future, never
            // Past.
            item.DateTimeType = (period.StartUtc <= SystemTime.UtcNow() ? DateTimeType.Current : DateTimeType.Future).ToString();
            return item;
        }

        // A status item of the period: its words, its period string and the time left until its end.
        private static DisplayItem Create(DateTimeRangeWithZone period, DisplayMeetingType type, string title, DisplayItemBuilderLocalization localization)
        {
            // The formatter decides both the period text and whether the remaining time is shown.
            var formatter = new DisplayPeriodStringFormater(localization.Culture, period, localization.LocalNow);
            // Time left counts to the period's end, not its start.
            var left = period.EndUtc - SystemTime.UtcNow();
            // Timestamp is the local now in the sortable "s" pattern, independent of the display
            // culture; DateTimeType starts as Current for callers to override.
            var item = new DisplayItem(period)
            {
                DisplayMeetingType = type,
                Title = title ?? string.Empty,
                Period = formatter.PeriodString,
                PeriodDateTimeRange = period,
                DateTimeType = DateTimeType.Current.ToString(),
                Timestamp = localization.LocalNow.ToString("s", CultureInfo.InvariantCulture)
            };
            // Nothing is set once the end has passed. A period ending in 2 h 35 min gives
            // HoursLeft 2 and MinutesLeft 35, and one ending in 26 h 5 min gives 26 and 5, since
            // hours are whole total hours and minutes only the 0–59 part.
            if (formatter.ShowRemainingTime && left > TimeSpan.Zero)
            {
                item.HoursLeft = ((int)left.TotalHours).ToString();
                item.MinutesLeft = left.Minutes.ToString();
            }
            return item;
        }
    }
}
