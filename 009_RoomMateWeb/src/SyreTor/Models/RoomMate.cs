/*
 * Defines the data a display screen sends to its clients, and the reception screen that lists
 * meetings across several rooms. ScreenInfo groups a screen's detail, security, visibility, time
 * and night-time settings. NightTimeInfo decides whether a local time falls in the night window,
 * and SeedTime captures the screen-local current time as separate fields.
 * ReceptionDisplayScreen.GetDisplayItemsAsync gathers each room's events, filters them by the past
 * and future settings, and labels them with the room name and wayfinding icon. It then sorts them,
 * converts them to display items, drops hidden ones and moves past ones to the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tallerel;
using Tallerel.Persistence;
using SyreTor.Commons;
using SyreTor.Localization;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Helpers;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;

namespace SyreTor.Models
{
	public class ScreenInfo
	{
		public string AlternativeMeetingOwner { get; set; }
		public string AlternativeMeetingTitle { get; set; }
		public bool CanBeActivated { get; set; }
		public string CustomerName { get; set; }
		public List<RoomDefectOptionViewModel> DefectOptions { get; set; }
		public Display21Features Display21Features { get; set; }
		public int FrameColorIntensity { get; set; }
		public bool IsFrameColorEnabled { get; set; }
		public bool IsTrial { get; set; }
		public string LastModifiedTime { get; set; }
		public NightTimeInfo NightTime { get; set; }
		public int? Paging { get; set; }
		public bool RefreshContainer { get; set; }
		public ScreenDetail ScreenDetail { get; set; }
		public ScreenSecurity ScreenSecurity { get; set; }
		public ScreenVisibility ScreenVisibility { get; set; }
		public ScreenTimeInfo TimeInfo { get; set; }
		public string TimeStamp { get; set; }
		public string Type { get; set; }
		public bool QbicScreen { get; set; }

		/// <summary>
		/// Gives "true" or "false" in lower case.
		/// </summary>
		public string HasPaging() => Paging.HasValue.ToString().ToLower();
    }

	public class Display21Features
	{
		public bool DefectReportingInOrionDesign { get; set; }
		public bool MeetingsTodayInOrionDesign { get; set; }
	}

	public class ScreenSecurity
	{
		public string PinCode { get; set; }
		public string Salt { get; set; }
	}

	public class ScreenVisibility
	{
		public bool ShowMeetinglistButton { get; set; }
	}

	public class ScreenDetail
	{
		public string Name { get; set; }
		public string Title { get; set; }
		public string Logo { get; set; }
		public string ImagePath { get; set; }
		public string Description { get; set; }
		public string Capacity { get; set; }
	}

	public class NightTimeInfo
	{
		public string Start { get; set; }
		public string End { get; set; }

		public NightTimeInfo(string start, string end)
		{
			// ":00" is appended to each argument, so "22" becomes "22:00".
			Start = start + ":00";
			End = end + ":00";
		}

		public bool IsNightTime(DateTime localTime)
		{
			// A bare ":00", which the constructor builds from a null or empty argument, also ends
			// as false because the empty hour fails to parse.
			if (String.IsNullOrEmpty(Start) || String.IsNullOrEmpty(End)) return false;

			int startHour, endHour;
			// Only the text before the first colon is parsed as the hour, so minutes are ignored.
			if (!int.TryParse(Start.Substring(0, Start.IndexOf(':')), out startHour) ||
				!int.TryParse(End.Substring(0, End.IndexOf(':')), out endHour)) return false;
			// Equal hours mean there is no night window.
			if (startHour == endHour) return false;

			// This window wraps past midnight. With hours 22 and 6, 23:30 and 05:00 are night and
			// 12:00 is not, and the end counts only at exactly 06:00.
			if (endHour < startHour)
				return (localTime.TimeOfDay >= TimeSpan.FromHours(startHour) ||
				        localTime.TimeOfDay <= TimeSpan.FromHours(endHour));

			// This is a same-day window with both bounds inclusive. For example, hours 1 and 5
			// cover 01:00 through 05:00.
			return (TimeSpan.FromHours(startHour) <= localTime.TimeOfDay &&
			        localTime.TimeOfDay <= TimeSpan.FromHours(endHour));
		}
	}

	public class ScreenTimeInfo
	{
		public string DateFormat { get; set; }
		public string TimeFormat { get; set; }
		public string AMDesignator { get; set; }
		public string LanguageCode { get; set; }
		public SeedTime SeedTime { get; set; }
		public string Date { get; set; }
		public string Time { get; set; }
	}

	public class SeedTime
	{
		public static SeedTime GetSeed(TimeZoneInfo timeZone) => new SeedTime(SystemTime.DateTimeNow(timeZone));

		public SeedTime(DateTime date)
		{
			this.Year = date.Year;
			this.Month = date.Month;
			this.Day = date.Day;
			this.Hour = date.Hour;
			this.Minute = date.Minute;
			this.Second = date.Second;
			this.Millisecond = date.Millisecond;
		}

		public int Year { get; private set; }
		public int Month { get; private set; }
		public int Day { get; private set; }
		public int Hour { get; private set; }
		public int Minute { get; private set; }
		public int Second { get; private set; }
		public int Millisecond { get; private set; }
	}

	public class ReceptionDisplayScreen : MultiRoomDisplayScreen
	{
		public sealed override DisplayScreenType Type => DisplayScreenType.Reception;

		public bool ShowPastMeetings { get; set; }

		public const int DefaultFutureTime = 24;
		private int? _futureTime;

		public int FutureTime
		{
			// An unset value reads as the 24-hour default.
			get => _futureTime.HasValue ? _futureTime.Value : DefaultFutureTime;
			set
			{
				// The default is stored as null, so HasFutureTime turns false and the filter uses
				// its no-horizon branch. Setting 24 then shows every upcoming meeting, while 12
				// limits them to starts within 12 hours.
				if (value == DefaultFutureTime)
					_futureTime = null;
				else
					_futureTime = value;
			}
		}

		private bool HasFutureTime() => _futureTime.HasValue;

		public override async Task<IEnumerable<DisplayItem>> GetDisplayItemsAsync()
		{
			var utcNow = SystemTime.UtcNow();
			// The screen-local now drives both the event filter and the localization.
			var screenNow = TimeZoneInfo.ConvertTimeFromUtc(utcNow, TimeZone);
			var bookings = new List<EventModel>();
			var eventFilter = MeetingDisplayFilter(screenNow);
			foreach (var room in Rooms)
			{
				// Rooms are fetched one after another, each awaited in turn.
				var todaysRoomAppointments= await GetTodaysRoomEventsAsync(room);
				// Only events whose ResourceId matches this room are kept, and they are ordered by
				// reservation start.
				var events = todaysRoomAppointments
					.Where(e => eventFilter(e) && e.ResourceId == room.ResourceId).OrderBy(appt => appt.ReservationPeriod.Start)
					.ToList();
				foreach (var apptModel in events)
				{
					// The meeting place is replaced by the room's display name, and each event
					// gets the room's wayfinding icon.
					if(room.DisplayName != apptModel.MeetingPlace) apptModel.MeetingPlace = room.DisplayName;
					apptModel.Direction = GetRoomWayfindingIcon(room.Id);
				}
				bookings.AddRange(events);
			}
			// EventModelSorter decides the final order across all rooms.
			bookings.Sort(new EventModelSorter());
			var localization = new DisplayItemBuilderLocalization(Culture, screenNow, TimeZone, null);
			// Hidden items are removed first, and past items are then moved to the end.
			return ReorderPastMeetings(RemoveHiddenMeetings(bookings.Select<EventModel, DisplayItem>(item => item.ToDisplayItem(localization)).ToList()));
		}

		private Func<EventModel, bool> MeetingDisplayFilter(DateTime zonedNow)
		{
			return (appt =>
			{
				// ReSharper disable once ConvertIfStatementToReturnStatement
				if (!HasFutureTime())
					return appt.Period.End > zonedNow || ShowPastMeetings;

				// With a horizon, finished meetings are dropped unless ShowPastMeetings is set,
				// and a meeting ending exactly now passes this check.
				if (!ShowPastMeetings && appt.Period.End < zonedNow)
					return false;

				// Ongoing meetings are always shown.
				if (appt.Period.End > zonedNow && appt.Period.Start < zonedNow)
					return true;

				// ReSharper disable once ConvertIfStatementToReturnStatement
				if (HasFutureTime())
				{
					// For example, at 10:00 with FutureTime 4, meetings starting before 14:00 are
					// kept. Past meetings that are allowed through also pass, since they start
					// before the horizon.
					var endOfHorizon = zonedNow.AddHours(FutureTime);

					return appt.Period.Start < endOfHorizon;
				}

				return false;
			});
		}

		protected override ScreenDetail GetDetail()
		{
			// Only Logo and Title are set, and the other detail fields stay null.
			return new ScreenDetail
			{
				Logo = Logo,
				Title = Title
			};
		}

		private static List<DisplayItem> RemoveHiddenMeetings(List<DisplayItem> items)
		{
			var tempList = new List<DisplayItem>();
			foreach (var item in items)
			{
				// BusyHidden and FutureHidden items are dropped.
				if (item.DisplayMeetingType != DisplayMeetingType.BusyHidden &&
				    item.DisplayMeetingType != DisplayMeetingType.FutureHidden)
					tempList.Add(item);
			}

			return tempList;
		}

		private static List<DisplayItem> ReorderPastMeetings(List<DisplayItem> bookings)
		{
			var tempList = new List<DisplayItem>();

			for (var i = 0; i < bookings.Count(); i++)
			{
				var item = bookings[i];
				// Past items are found by comparing the DateTimeType string with the enum's name.
				if (item.DateTimeType == DateTimeType.Past.ToString())
				{
					tempList.Add(item);
				}
			}

			if (tempList.Any())
			{
				// Each past item is removed and re-appended in turn, so [P1, A, P2, B] becomes [A,
				// B, P1, P2]. The input list itself is changed and returned.
				foreach (var item in tempList)
				{
					bookings.Remove(item);
					bookings.Add(item);
				}
			}
			return bookings;
		}
	}
}
