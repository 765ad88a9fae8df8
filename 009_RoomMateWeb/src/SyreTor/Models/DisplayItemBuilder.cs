/*
 * Turns a room's bookings for the screen's local day into an ordered list of display items. It
 * then puts a status item at the front (closed, available until, available all day) and works out
 * how many minutes the leading item may run. Build expands each booking into optional pre- and
 * post-booking unavailable slots around it, dropping anything already ended.
 * AddCurrentStatusOfRoom then picks the leading item from opening hours and the first remaining
 * item, and Merge folds the second item into the first. Comparisons mix the localization's
 * LocalNow with SystemTime.UtcNow and SystemTime.DateTimeNow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel;
using SyreTor.Localization;
using RoomMate.Web.Domain;

namespace SyreTor.Models
{
	public class DisplayItemBuilder
	{
		private readonly DisplayItemBuilderLocalization _localization;

		private RoomDescription RoomDescription { get; set; }

		DisplayItemBuilder(DisplayItemBuilderLocalization localization) {
			_localization = localization;
		}

		/// <summary>
		/// localNow should be the screen's local time, since it is compared with opening hours and
		/// with each booking's day list.
		/// </summary>
		public DisplayItemBuilder(DisplayScreen screen, DateTime localNow, RoomDescription roomDescription) : this(new DisplayItemBuilderLocalization(screen.Culture, localNow, screen.TimeZone, roomDescription)) {
			RoomDescription = roomDescription;
		}


		/// <summary>
		/// Returns the first element itself, mutated, with the second's period, title, type, owner
		/// and privacy copied into its Next* fields. Items after the second are ignored, and an
		/// empty list throws because First is used.
		/// </summary>
		public static DisplayItem Merge(List<DisplayItem> firstTwo)
		{
			var returnItem = firstTwo.First();
			if(firstTwo.Count() > 1)
			{
                returnItem.HasNextInfo = true;
                returnItem.NextPeriod = firstTwo[1].Period;
                returnItem.NextTitle = firstTwo[1].Title;
                returnItem.NextType = firstTwo[1].Type;
				returnItem.NextOwner = firstTwo[1].Owner;
				returnItem.NextIsPrivate = firstTwo[1].IsPrivate;
            }
			return returnItem;
		}

		/// <summary>
		/// Tomorrow's opening hours are fetched as well, so that after closing a closed period can
		/// run until tomorrow's opening.
		/// </summary>
		public IEnumerable<DisplayItem> Build(IList<EventModel> bookings) {
			var events = GetDayList(bookings).ToList();
			var dayOpeningHours = RoomDescription.GetOpeningHours(_localization.LocalNow);
            var tomorrowsOpeningHours = RoomDescription.GetOpeningHours(_localization.LocalNow.AddDays(1));
			return AddCurrentStatusOfRoom(events, dayOpeningHours, tomorrowsOpeningHours);
		}
		/// <summary>
		/// Output order follows input order: pre slot, booking, post slot for each booking.
		/// Bookings must arrive sorted by start, because the first item is treated as what happens
		/// next.
		/// </summary>
		private IEnumerable<DisplayItem> GetDayList(IEnumerable<EventModel> events) {
			var todaysEvents = new List<DisplayItem>();
			// Keeps bookings whose day list contains today's local date, so a multi-day booking
			// appears on every day it covers.
			foreach(var day in events.Where(b => b.Period.GetDayList().Contains(_localization.LocalNow.Date))) {
				// Adds a slot of BookingPreMinutes before the start, unless the booking is
				// confirmed and now is no earlier than 15 minutes before the start. Example: a
				// start of 10:00 with 30 pre minutes gives an unavailable 9:30-10:00 item.
				if(day.BookingPreMinutes > 0 && !(day.ConfirmTime.HasValue && SystemTime.UtcNow() >= day.Period.StartUtc.AddMinutes(-15))) {
					var unavailablePeriodItem = EventModelToDisplayItem.GetUnavailableEvent( new DateTimeRangeWithZone(day.Period.Start.AddMinutes(-1 * day.BookingPreMinutes), day.Period.Start, day.Period.TimeZoneInfo), RoomDescription.DisplayName, _localization);
					if(unavailablePeriodItem.PeriodDateTimeRange.EndUtc > SystemTime.UtcNow()) {
						todaysEvents.Add(unavailablePeriodItem);
					}
				}
				// The booking itself is listed only until it ends.
				if(day.Period.EndUtc > SystemTime.UtcNow()) {
					todaysEvents.Add(EventModelToDisplayItem.ToDisplayItem(day, _localization));
				}
                // Post slot runs from the booking end for BookingPostMinutes and, like the pre
                // slot, is kept only while it has not ended.
                if (day.BookingPostMinutes > 0)
                {
                    var unavailablePeriodItem = EventModelToDisplayItem.GetUnavailableEvent(new DateTimeRangeWithZone(day.Period.End, day.Period.End.AddMinutes(1 * day.BookingPostMinutes), day.Period.TimeZoneInfo), RoomDescription.DisplayName, _localization);
                    if (unavailablePeriodItem.PeriodDateTimeRange.EndUtc > SystemTime.UtcNow())
                    {
                        todaysEvents.Add(unavailablePeriodItem);
                    }
                }
        }
			return todaysEvents;
		}
		/// <summary>
		/// Mutates and returns the given list. onlyDeclinedBookings is true when no item is Future,
		/// FutureHidden or Unavailable, which includes an empty list; in that case a NoUpcoming
		/// item is appended at the end.
		/// </summary>
		private IEnumerable<DisplayItem> AddCurrentStatusOfRoom(IList<DisplayItem> bookings, DateTimeRange todaysOpeningHours, DateTimeRange tomorrowsOpeningHours) {
			var first = bookings.FirstOrDefault();
			var onlyDeclinedBookings = !bookings.Any(b => b.DisplayMeetingType == DisplayMeetingType.Future || b.DisplayMeetingType == DisplayMeetingType.FutureHidden || b.DisplayMeetingType == DisplayMeetingType.Unavailable );
            
			if(first != null) {
				var startUtc = first.PeriodDateTimeRange.StartUtc;
                var start = first.PeriodDateTimeRange.Start;
                // Before opening, a Closed item runs from now until today's opening.
                if (todaysOpeningHours.Start > _localization.LocalNow) {
					bookings.Insert(0, EventModelToDisplayItem.GetClosedEvent( new DateTimeRangeWithZone(_localization.LocalNow, todaysOpeningHours.Start, _localization.TimeZoneInfo), _localization));
                }
				else if(todaysOpeningHours.End < _localization.LocalNow && (first.DisplayMeetingType == DisplayMeetingType.Future || first.DisplayMeetingType == DisplayMeetingType.FutureHidden))
                { //tomorrow
                    // After closing, with a future booking first, a ClosedAllDay item runs from
                    // today's closing to tomorrow's opening.
                    bookings.Insert(0, EventModelToDisplayItem.GetClosedAllDayEvent(new DateTimeRangeWithZone(todaysOpeningHours.End, tomorrowsOpeningHours.Start, _localization.TimeZoneInfo), _localization));
                } 
				else if(first.PeriodDateTimeRange.Start > todaysOpeningHours.End) {
                    // The first item starts after closing, so the room is available until closing.
                    bookings.Insert(0, EventModelToDisplayItem.GetAvailableUntilEvent(new DateTimeRangeWithZone(SystemTime.DateTimeNow(first.PeriodDateTimeRange.TimeZoneInfo), todaysOpeningHours.End, first.PeriodDateTimeRange.TimeZoneInfo), _localization));
                }
                else if (startUtc > SystemTime.UtcNow())
                {
                    // The first item starts later today: for example, now 9:10 and a booking at
                    // 10:00 give an available item for 9:10-10:00.
                    bookings.Insert(0, EventModelToDisplayItem.GetAvailableUntilEvent(new DateTimeRangeWithZone(SystemTime.DateTimeNow(first.PeriodDateTimeRange.TimeZoneInfo), start, first.PeriodDateTimeRange.TimeZoneInfo), _localization));
                }
				else {
					// The first item is already running, so no status item is inserted; a running
					// unavailable slot is retyped UnavailableNow.
					first.DisplayMeetingType = first.DisplayMeetingType == DisplayMeetingType.Unavailable ? DisplayMeetingType.UnavailableNow : first.DisplayMeetingType;
				}
			}
			else if(todaysOpeningHours.Start > _localization.LocalNow) {
				// With no bookings, the same before-opening and after-closing closed cases apply.
				bookings.Insert(0, EventModelToDisplayItem.GetClosedEvent( new DateTimeRangeWithZone(_localization.LocalNow, todaysOpeningHours.Start, _localization.TimeZoneInfo), _localization));
			}
			else if (todaysOpeningHours.End < _localization.LocalNow) {
				bookings.Insert(0, EventModelToDisplayItem.GetClosedAllDayEvent( new DateTimeRangeWithZone(todaysOpeningHours.End, tomorrowsOpeningHours.Start, _localization.TimeZoneInfo), _localization));
			}
			else {
				// Open with no bookings: the room is available until closing when closing is more
				// than 5 minutes before the end of the day, otherwise all day. A 17:00 closing
				// gives "until 17:00"; 23:58 gives all day.
				if (todaysOpeningHours.End > _localization.LocalNow && (_localization.LocalNow.EndOfDay() - todaysOpeningHours.End).TotalMinutes > 5) {
					bookings.Insert(0, EventModelToDisplayItem.GetAvailableUntilEvent(new DateTimeRangeWithZone(SystemTime.DateTimeNow(_localization.TimeZoneInfo), todaysOpeningHours.End, _localization.TimeZoneInfo), _localization));
				} else {
					bookings.Insert(0, EventModelToDisplayItem.GetAvailableAllDayEvent(new DateTimeRangeWithZone(_localization.LocalNow, _localization.LocalNow.EndOfDay(), _localization.TimeZoneInfo), _localization));
				}
			}
			if(onlyDeclinedBookings) {
				bookings.Add(EventModelToDisplayItem.GetNoUpcomingEvent(new DateTimeRangeWithZone(_localization.LocalNow, _localization.LocalNow.EndOfDay(), _localization.TimeZoneInfo), _localization));
			}

			// Closed leading items get no durations. Otherwise MaxDurationMinutes runs to the next
			// item's start when that item has a Period string and is not free, and to the end of
			// the day when it does not.
			if(UsesDuration(bookings[0])) {
				if(bookings.Count > 1 && !string.IsNullOrEmpty(bookings[1].Period) && !bookings[1].IsFree) {
					bookings.First().MaxDurationMinutes = GetMaxDurationMinutes(_localization.TimeZoneInfo, bookings[1].PeriodDateTimeRange.Start);
					// NextMeetingMinutes also adds the next item's Duration when that item is an
					// unavailable slot, covering the blocked time after it.
					bookings.First().NextMeetingMinutes = GetDurationToNextMeeting(_localization.TimeZoneInfo, bookings[1].PeriodDateTimeRange.Start, bookings[1].DisplayMeetingType == DisplayMeetingType.Unavailable ? bookings[1].PeriodDateTimeRange.Duration : 0);
				}
				else if(bookings.Count > 0) {
					bookings.First().MaxDurationMinutes = GetMaxDurationMinutes(_localization.TimeZoneInfo);
				}
			}

			// A free leading item with 15 minutes or less left is removed, so the following item
			// leads instead.
			if(bookings.First().IsFree && bookings.First().MaxDurationMinutes <= 15) {
				bookings.RemoveAt(0);
			}
			return bookings;
		}

		private bool UsesDuration(DisplayItem displayItem) {
			return displayItem.DisplayMeetingType != DisplayMeetingType.ClosedAllDay && displayItem.DisplayMeetingType != DisplayMeetingType.Closed;
		}

		public static int GetDurationToNextMeeting(TimeZoneInfo timeZoneInfo, DateTime end, int duration) {
			// Truncated whole minutes to end, plus one, plus duration: now 9:10:30 and end 10:00
			// give 49 + 1 = 50 before duration.
			return (int)(end - SystemTime.DateTimeNow(timeZoneInfo)).TotalMinutes + 1 + duration;
		}

		public static int GetMaxDurationMinutes(TimeZoneInfo timeZoneInfo) {
			return GetMaxDurationMinutes(timeZoneInfo, SystemTime.DateTimeNow(timeZoneInfo).EndOfDay());
		}

		/// <summary>
		/// Same truncate-then-add-one rule: 9:10:30 to 10:00 gives 50. The one-argument overload
		/// uses the end of the current day in that zone.
		/// </summary>
		public static int GetMaxDurationMinutes(TimeZoneInfo timeZoneInfo, DateTime end) {
			return (int)(end - SystemTime.DateTimeNow(timeZoneInfo)).TotalMinutes + 1;
		}

        private IEnumerable<DisplayItem> ConvertToDisplayItems(IEnumerable<EventModel> bookings, RoomDescription resourceInfo)
        {
            var displayItems = new List<DisplayItem>();
            foreach (var eventModel in bookings)
            {
                displayItems.Add(EventModelToDisplayItem.ToDisplayItem(eventModel, _localization));
            }
            return displayItems;
        }
	}
}
