/*
 * Models a room shown on display screens and turns its cached calendar appointments into display
 * items. GetDisplayItemsAsync reads the room's events for a screen from the cache repository,
 * keyed by the calendar folder of the room's mailbox. It sorts them by start and passes them to a
 * DisplayItemBuilder, together with the tenant's room description and the current time in the
 * screen's zone. The display name falls back from the custom name to the data-source name to the
 * address, and a custom name equal to the data-source name reads as empty. DisplayExtenstions maps
 * screen types to edit view models, editor view names and style select lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Tallerel;
using Tallerel.Persistence;
using CalteRo;
using SyreTor.Localization;
using SyreTor.MvcExtensions.Validation;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using RoomMate.Web.Validation;
using FolderId = Microsoft.Exchange.WebServices.Data.FolderId;

namespace SyreTor.Models
{
	[DebuggerDisplay("Type: {GetType().Name}, Name = {NameInDataSource}")]
	public abstract class RoomAtDisplay : IEntity
	{
		public int Id { get; set; }

		public bool PermissionsValidated { get; set; }

		private string _nameInDataSource = "";
		private string _customName = "";

		[DisplayName("Display name")]
		[Unique(typeof(UniqueDisplayNameValidator))]
		public string DisplayName
		{
			// The first non-empty value wins. For example, CustomName "" and NameInDataSource
			// "Board" give "Board", and with both empty the Address is shown.
			get
			{
				if (!string.IsNullOrEmpty(CustomName))
					return CustomName;
				if (!string.IsNullOrEmpty(NameInDataSource))
					return NameInDataSource;
				return Address;
			}
			// Setting the display name only sets the custom name, so assigning the current
			// data-source name leaves CustomName reading as empty.
			set { CustomName = value; }
		}

		[DisplayName("Name")]
		public string NameInDataSource
		{
			get { return _nameInDataSource; }
			set
			{
				// A new data-source name equal to the stored custom name clears that custom name,
				// so the override does not simply repeat the source name.
				_nameInDataSource = value;
				if (value == _customName)
					_customName = "";
			}
		}

		public string CustomName
		{
			// The getter also hides a custom name that matches a data-source name set later. For
			// example, source "Board" and custom "Board" read as "".
			get { return _customName == NameInDataSource ? "" : _customName; }
			set { _customName = value; }
		}

		[DisplayName("ID")]
		[Unique(typeof(UniqueRoomAddressValidator))]
		public string Address { get; set; }

		public string Description { get; set; }

		[LogoSelectListProvider]
		public string ImagePath { get; set; }

		public int? Capacity { get; set; }

		/// <summary>
		/// The room mailbox's calendar folder is built anew from Address on every read, through
		/// MailBox, which subclasses may override.
		/// </summary>
		public FolderId ExchangeFolderId => new FolderId(WellKnownFolderName.Calendar, MailBox);

		protected virtual Mailbox MailBox => new Mailbox(Address);

		public abstract int ResourceId { get; }
		public abstract string DataSourceId { get; }
		public abstract void UpdateRoomDescription(RoomDescription description);
		public RoomDescription GetDescription(RoomMate.Web.Tenancy.Tenant tenant) => tenant.GetRoomDescriptionFor(this);
		public abstract ResourceDisplayModel GetDisplayModel(Tenant tenant);
		public abstract void Cancel(AppointmentBase appointment);
		protected abstract int GetResourceId(AppointmentBase appointment);

		internal async Task<IList<EventModel>> GetTodaysEventsAsync(DisplayScreen screen)
		{
			Localizer.CreateLocalizer(screen.Culture);
			return (await FetchTodaysAppointmentsAsync(screen)).OrderBy(appt => appt.Start).ToList();
		}

		internal async Task<List<EventModel>> FetchTodaysAppointmentsAsync(DisplayScreen screen)
		{
			var appService = IoC.Resolve<CacheAppointmentRepository>();
			return await appService.GetAppointmentsFromCacheAsync(screen, ExchangeFolderId);
		}

		internal async
			Task<IEnumerable<DisplayItem>> GetDisplayItemsAsync(DisplayScreen screen)
		{
			// UTC now is read once and converted to the screen's zone, so the builder classifies
			// every item against the same instant.
			var utcNow = SystemTime.UtcNow();
			var appointments = await GetTodaysEventsAsync(screen);
			var description = GetDescription(screen.Tenant);
			var displayNowTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, screen.TimeZone);
			var builder = new DisplayItemBuilder(screen, displayNowTime, description);
			return builder.Build(appointments);
		}
	}

	public static class DisplayExtenstions
	{
		public static EditScreenViewModel ToViewModel(this DisplayScreen screen)
		{
			// Screen subtypes are tested in this order, and any other subtype throws
			// ArgumentOutOfRangeException.
			if (screen is RoomDisplayScreen roomScreen) return EditExchangeRoomScreenViewModel.CreateFrom(roomScreen);
			if (screen is ReceptionDisplayScreen receptionScreen) return EditExchangeReceptionScreenViewModel.CreateFrom(receptionScreen);
			if (screen is AreaDisplayScreen areaScreen) return EditExchangeAreaScreenViewModel.CreateFrom(areaScreen);
			if (screen is MobileDisplayScreen mobileScreen) return EditExchangeMobileScreenViewModel.CreateFrom(mobileScreen);

			throw new ArgumentOutOfRangeException(nameof(screen), $"The supplied screen type {screen.GetType()} is not supported");
		}

		public static EditScreenViewModel CreateViewModel(this DisplayScreenType screenType, string defaultTimeZone = "Romance Standard Time")
		{
			// Only Reception, Area and Room are handled here, and any other value throws.
			switch (screenType)
			{
				case DisplayScreenType.Reception: return new EditExchangeReceptionScreenViewModel { TimeZoneId = defaultTimeZone };
				case DisplayScreenType.Area: return new EditExchangeAreaScreenViewModel { TimeZoneId = defaultTimeZone };
				case DisplayScreenType.Room:
					// The new RoomDisplayScreen is built only to copy its default interaction
					// settings into the view model.
					var screen = new RoomDisplayScreen();

					return new EditExchangeRoomScreenViewModel
					{
						TimeZoneId = defaultTimeZone,
						ConfirmationDeadlineLimit = screen.ConfirmationDeadlineLimit,
						ConfirmationInAdvanceLimit = screen.ConfirmationInAdvanceLimit,
						ConfirmationEnabled = screen.ConfirmationEnabled,
						BookingEnabled = screen.BookingEnabled,
						ReschedulingEnabled = screen.ReschedulingEnabled
					};
				default: throw new ArgumentOutOfRangeException(nameof(screenType));
			}
		}

		/// <summary>
		/// For example, Room gives "EditRoomScreen".
		/// </summary>
		public static string GetEditorViewName(this DisplayScreenType screenType) => "Edit" + screenType + "Screen";

		public static IEnumerable<System.Web.Mvc.SelectListItem> ToStylesSelectList(this IEnumerable<DesignStyleDescriptor> styles) => ToStylesSelectList(styles, DesignStyle.Default);

		public static IEnumerable<System.Web.Mvc.SelectListItem> ToStylesSelectList(this IEnumerable<DesignStyleDescriptor> styles, DesignStyle selectedStyle)
		{
			var pairs = styles.Select(s => new { Key = s.StyleId, Value = s.FriendlyName }).ToList();
			// Items use StyleId as the value and FriendlyName as the text, with selectedStyle
			// preselected. An empty style sequence yields an empty list with no selection.
			return pairs.Any()
				? new System.Web.Mvc.SelectList(pairs, "Key", "Value", selectedStyle.StyleId)
				: new System.Web.Mvc.SelectList(new List<string>(), null);
		}
	}
}
