/*
 * Carries room display screen settings between the domain RoomDisplayScreen and the edit form.
 * CreateFrom reads a screen, turning nulls into show and hide flags and the None sentinel, and
 * MapTo turns them back into nulls. For a bulk edit, the caller fills BulkEditScreens with
 * per-screen models and then calls InitForBulkEdit, which fills this model by reflection. AddError
 * records failures in Status and Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyreTor.Localization;
using SyreTor.Models;
using RoomMate.Web.Domain;
using RoomMate.Web.FeatureToggles;

namespace RoomMate.Web.Models
{
    // Editor of one room display (EditRoomScreen), or of several at once (BulkEditScreens: only the values they share are shown).
    public class EditExchangeRoomScreenViewModel : EditScreenViewModel, IUserGuidanceModel
    {
        /// <summary>
        /// CreateFrom reads this, but MapTo does not write it back; the same holds for IsEnabled,
        /// RoomId, the defect options and the tags.
        /// </summary>
        public string Name { get; set; }

        [LocalizedLabel(Labels.Title)]
        public string Title { get; set; }

        public bool IsEnabled { get; set; }

        [LocalizedLabel(Labels.ShowRoomImage)]
        public bool ShowRoomImage { get; set; }

        [LocalizedLabel(Labels.ShowMeetinglistButton)]
        public bool ShowMeetinglistButton { get; set; }

        [LocalizedLabel(Labels.BookingEnabled)]
        public bool BookingEnabled { get; set; }

        [LocalizedLabel(Labels.ConfirmationEnabled)]
        public bool ConfirmationEnabled { get; set; }

        [LocalizedLabel(Labels.ReschedulingEnabled)]
        public bool ReschedulingEnabled { get; set; }

        [LocalizedLabel(Labels.PinCodeRequired)]
        public bool PinCodeRequired { get; set; }

        [LocalizedLabel(Labels.ConfirmationInAdvanceLimit)]
        public int ConfirmationInAdvanceLimit { get; set; }

        [LocalizedLabel(Labels.ConfirmationDeadlineLimit)]
        public int ConfirmationDeadlineLimit { get; set; }

        public int RoomId { get; set; }

        public List<RoomDefectOption> RoomDefectOptions { get; set; } = new List<RoomDefectOption>();

        public List<Tag> Tags { get; set; } = new List<Tag>();

        public Dictionary<int, List<string>> RoomScreenTags { get; set; } = new Dictionary<int, List<string>>();

        /// <summary>
        /// Get-only, so InitForBulkEdit never copies it. Callers add one model per screen before
        /// calling that method.
        /// </summary>
        public List<EditExchangeRoomScreenViewModel> BulkEditScreens { get; } = new List<EditExchangeRoomScreenViewModel>();

        public string DataSourceProductName { get; set; }

        public bool SupportsInteractivity { get; set; }

        public Status Status { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Always null.
        /// </summary>
        public Dictionary<string, string> Links => null;

        /// <summary>
        /// Sets both, so an Error status always comes with a message.
        /// </summary>
        public void AddError(string message)
        {
            Status = Status.Error;
            Message = message;
        }

        /// <summary>
        /// HideTitle and HideOwner are true exactly when the screen stores an alternative title or
        /// owner. A missing sleep start or end becomes the text None, so the form has a value to
        /// show.
        /// </summary>
        public static EditExchangeRoomScreenViewModel CreateFrom(RoomDisplayScreen roomScreen)
        {
            return new EditExchangeRoomScreenViewModel
            {
                Id = roomScreen.Id,
                RoomId = roomScreen.RoomId,
                Name = roomScreen.Name,
                Title = roomScreen.Title,
                IsEnabled = roomScreen.IsEnabled,
                LanguageId = roomScreen.Language.Id,
                Logo = roomScreen.Logo,
                ShowLogo = roomScreen.HasLogo,
                BackgroundImage = roomScreen.BackgroundImage,
                ShowBackgroundImage = roomScreen.HasBackgroundImage,
                BackgroundColor = roomScreen.BackgroundColor,
                ShowBackgroundColor = roomScreen.HasBackgroundColor,
                BackgroundImageFit = roomScreen.BackgroundImageFit,
                FontColor = roomScreen.FontColor,
                ShowFontColor = roomScreen.HasFontColor,
                EnableFrameColor = roomScreen.EnableFrameColor,
                FrameColorIntensity = roomScreen.FrameColorIntensity,
                TimeZoneId = roomScreen.TimeZoneId,
                TimeFormat = roomScreen.DateTimeFormat.TimeFormat,
                DateFormat = roomScreen.DateTimeFormat.DateFormat,
                Style = roomScreen.Style,
                CustomStyle = roomScreen.CustomStyle,
                AlternativeMeetingTitle = roomScreen.AlternativeMeetingTitle.SafeTrim(true),
                AlternativeMeetingOwner = roomScreen.AlternativeMeetingOwner.SafeTrim(true),
                HideTitle = roomScreen.AlternativeMeetingTitle != null,
                HideOwner = roomScreen.AlternativeMeetingOwner != null,
                ShowRoomImage = roomScreen.ShowRoomImage,
                ShowMeetinglistButton = roomScreen.ShowMeetinglistButton,
                BookingEnabled = roomScreen.BookingEnabled,
                ConfirmationEnabled = roomScreen.ConfirmationEnabled,
                ReschedulingEnabled = roomScreen.ReschedulingEnabled,
                PinCodeRequired = roomScreen.PinCodeRequired,
                ConfirmationInAdvanceLimit = roomScreen.ConfirmationInAdvanceLimit,
                ConfirmationDeadlineLimit = roomScreen.ConfirmationDeadlineLimit,
                RoomDefectOptions = roomScreen.RoomDefectOptions.ToList(),
                Tags = roomScreen.Tags.ToList(),
                NightTime = Features.NightTime.AsFeatureToggle(roomScreen.Tenant),
                SleepStart = roomScreen.SleepStart ?? "None",
                SleepEnd = roomScreen.SleepEnd ?? "None"
            };
        }

        public void MapTo(RoomDisplayScreen roomScreen)
        {
            roomScreen.TimeZoneId = TimeZoneId;
            roomScreen.TimeFormat = TimeFormat;
            roomScreen.DateFormat = DateFormat;
            roomScreen.Title = Title;
            roomScreen.LanguageId = LanguageId;
            // An unticked Show box stores null and discards the form's value. The image fit
            // follows the background image's box.
            roomScreen.Logo = ShowLogo ? Logo : null;
            roomScreen.BackgroundImage = ShowBackgroundImage ? BackgroundImage : null;
            roomScreen.BackgroundColor = ShowBackgroundColor ? BackgroundColor : null;
            roomScreen.FontColor = ShowFontColor ? FontColor : null;
            roomScreen.BackgroundImageFit = ShowBackgroundImage ? BackgroundImageFit : null;
            roomScreen.EnableFrameColor = EnableFrameColor;
            roomScreen.FrameColorIntensity = FrameColorIntensity;
            // The form's Style holds the joined style id and is split here. Modern:Dark stores
            // Style Modern and CustomStyle Dark, while Modern or Modern: leaves CustomStyle null.
            roomScreen.Style = Helpers.DesignSubdesignParser.DesignOf(Style);
            roomScreen.CustomStyle = Helpers.DesignSubdesignParser.SubDesignOf(Style);
            // An unticked box stores null, which CreateFrom reads back as HideTitle false.
            roomScreen.AlternativeMeetingTitle = HideTitle ? AlternativeMeetingTitle.SafeTrim(false) : null;
            roomScreen.AlternativeMeetingOwner = HideOwner ? AlternativeMeetingOwner.SafeTrim(false) : null;
            roomScreen.ShowRoomImage = ShowRoomImage;
            roomScreen.ShowMeetinglistButton = ShowMeetinglistButton;
            roomScreen.BookingEnabled = BookingEnabled;
            roomScreen.ConfirmationEnabled = ConfirmationEnabled;
            roomScreen.ReschedulingEnabled = ReschedulingEnabled;
            roomScreen.PinCodeRequired = PinCodeRequired;
            roomScreen.ConfirmationInAdvanceLimit = ConfirmationInAdvanceLimit;
            roomScreen.ConfirmationDeadlineLimit = ConfirmationDeadlineLimit;
            // The None sentinel set by CreateFrom goes back to null.
            roomScreen.SleepStart = SleepStart == "None" ? null : SleepStart;
            roomScreen.SleepEnd = SleepEnd == "None" ? null : SleepEnd;
        }

        // Takes over every value that all screens of the bulk edit share; the others stay empty.
        public void InitForBulkEdit()
        {
            // Every public property with a getter, a setter and no index parameters takes part,
            // including inherited ones. Get-only properties such as BulkEditScreens and Links are
            // skipped.
            foreach (var property in typeof(EditExchangeRoomScreenViewModel).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                // Distinct uses each value's Equals. Bools, ints, enums and strings compare by
                // value, while lists and dictionaries compare by reference, so one carries over
                // only if every screen holds the same instance. For example, BookingEnabled values
                // true, true and false give two values, so the property keeps its current value.
                // Three screens titled Lobby give one value, which is copied. An empty
                // BulkEditScreens changes nothing.
                var values = BulkEditScreens.Select(s => property.GetValue(s)).Distinct().ToList();
                if (values.Count == 1) property.SetValue(this, values[0]);
            }
        }
    }
}
