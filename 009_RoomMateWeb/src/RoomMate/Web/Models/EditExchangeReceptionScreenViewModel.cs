/*
 * Edits a reception display screen. CreateFrom fills this form model from a stored
 * ReceptionDisplayScreen, including its title, past-meeting choice and search span, and MapTo
 * writes the edited values back onto an existing screen. AddError sets Status and Message for
 * feedback. Paired Show and Hide flags decide on save whether each visual value is kept or nulled,
 * and sleep hours move between null on the screen and the text None in the form.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SyreTor.Localization;
using SyreTor.Models;
using RoomMate.Web.FeatureToggles;
using FeatureToggle.Core;

namespace RoomMate.Web.Models
{
    public class EditExchangeReceptionScreenViewModel : EditScreenViewModel, IUserGuidanceModel
    {
        [RequiredLocalized]
        [LocalizedLabel(Labels.ExchangeRoomName)]
        [LocalizedHelp(Helps.ExchangeRoomName)]
        public string Name { get; set; }

        [LocalizedLabel(Labels.Title)]
        [LocalizedHelp(Helps.Title)]
        public string Title { get; set; }

        [LocalizedLabel(Labels.ShowPastMeetings)]
        [LocalizedHelp(Helps.PastMeetings)]
        public bool ShowPastMeetings { get; set; }

        [LocalizedLabel(Labels.SearchSpan)]
        [LocalizedHelp(Helps.FutureTime)]
        public int FutureTime { get; set; }

        [LocalizedLabel(Labels.PagingInterval)]
        [LocalizedHelp(Helps.PagingInterval)]
        public int PagingInterval { get; set; }

        public Status Status { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Returns null on every read, so this screen offers no links through the interface.
        /// </summary>
        public Dictionary<string, string> Links { get { return null; } }

        public List<EditScreenIncludedRoomsViewModel> IncludedRooms { get; set; }

        public IFeatureToggle Wayfinding { get; set; }

        public void AddError(string message)
        {
            Status = Status.Error;
            Message = message;
        }

        /// <summary>
        /// Dereferences Language and DateTimeFormat, so a screen missing either throws here. A
        /// non-null alternative title or owner, empty included, turns on HideTitle or HideOwner,
        /// which is how MapTo later knows to keep that text.
        /// </summary>
        public static EditExchangeReceptionScreenViewModel CreateFrom(ReceptionDisplayScreen receptionScreen)
        {

            return new EditExchangeReceptionScreenViewModel
            {
                Id = receptionScreen.Id,
                LanguageId = receptionScreen.Language.Id,
                Logo = receptionScreen.Logo,
                ShowLogo = receptionScreen.HasLogo,
                BackgroundImage = receptionScreen.BackgroundImage,
                ShowBackgroundImage = receptionScreen.HasBackgroundImage,
                BackgroundColor = receptionScreen.BackgroundColor,
                ShowBackgroundColor = receptionScreen.HasBackgroundColor,
                BackgroundImageFit = receptionScreen.BackgroundImageFit,
                FontColor = receptionScreen.FontColor,
                ShowFontColor = receptionScreen.HasFontColor,
                Name = receptionScreen.Name,
                Title = receptionScreen.Title,
                ShowPastMeetings = receptionScreen.ShowPastMeetings,
                FutureTime = receptionScreen.FutureTime,
                TimeZoneId = receptionScreen.TimeZoneId,
                TimeFormat = receptionScreen.DateTimeFormat.TimeFormat,
                DateFormat = receptionScreen.DateTimeFormat.DateFormat,
                Style = receptionScreen.Style,
                CustomStyle = receptionScreen.CustomStyle,
                AlternativeMeetingTitle = receptionScreen.AlternativeMeetingTitle.SafeTrim(true),
                AlternativeMeetingOwner = receptionScreen.AlternativeMeetingOwner.SafeTrim(true),
                HideTitle = receptionScreen.AlternativeMeetingTitle != null,
                HideOwner = receptionScreen.AlternativeMeetingOwner != null,
                PagingInterval = receptionScreen.PagingInterval,
                Wayfinding = Features.Wayfinding.AsFeatureToggle(receptionScreen.Tenant),
                NightTime = Features.NightTime.AsFeatureToggle(receptionScreen.Tenant),
                SleepStart = receptionScreen.SleepStart ?? "None",
                SleepEnd = receptionScreen.SleepEnd ?? "None"
            };
        }

        /// <summary>
        /// Writes only editable settings onto the given screen; Id and the feature toggles are not
        /// copied back, so the caller supplies the already loaded screen.
        /// </summary>
        public void MapTo(ReceptionDisplayScreen receptionDisplayScreen)
        {
            receptionDisplayScreen.TimeZoneId = TimeZoneId;
            receptionDisplayScreen.TimeFormat = TimeFormat;
            receptionDisplayScreen.DateFormat = DateFormat;
            receptionDisplayScreen.Title = Title;
            receptionDisplayScreen.Name = Name;
            receptionDisplayScreen.ShowPastMeetings = ShowPastMeetings;
            receptionDisplayScreen.LanguageId = LanguageId;
            // Each cleared Show flag stores null for its value, so unticking ShowBackgroundColor
            // removes the saved color even though BackgroundColor still holds one.
            receptionDisplayScreen.Logo = (ShowLogo) ? Logo : null;
            receptionDisplayScreen.BackgroundImage = (ShowBackgroundImage) ? BackgroundImage : null;
            receptionDisplayScreen.BackgroundColor = (ShowBackgroundColor) ? BackgroundColor : null;
            receptionDisplayScreen.FontColor = (ShowFontColor) ? FontColor : null;
            // Fit follows ShowBackgroundImage, since it has no flag of its own.
            receptionDisplayScreen.BackgroundImageFit = ShowBackgroundImage ? BackgroundImageFit : null;
            // Design and subdesign are parsed out of the combined Style value, so a CustomStyle
            // bound from the form is ignored on save.
            receptionDisplayScreen.Style = Helpers.DesignSubdesignParser.DesignOf(Style);
            receptionDisplayScreen.CustomStyle = Helpers.DesignSubdesignParser.SubDesignOf(Style);
            // Alternative texts survive only while the matching Hide flag is set; otherwise null
            // is stored, which CreateFrom turns back into a cleared Hide flag.
            receptionDisplayScreen.AlternativeMeetingTitle = (HideTitle) ? AlternativeMeetingTitle.SafeTrim(false) : null;
            receptionDisplayScreen.AlternativeMeetingOwner = (HideOwner) ? AlternativeMeetingOwner.SafeTrim(false) : null;
            receptionDisplayScreen.FutureTime = FutureTime;
            receptionDisplayScreen.PagingInterval = PagingInterval;
            // The None value becomes null again, e.g. None saves as null and 18 saves as 18,
            // mirroring CreateFrom.
            receptionDisplayScreen.SleepStart = SleepStart == "None" ? null : SleepStart;
            receptionDisplayScreen.SleepEnd = SleepEnd == "None" ? null : SleepEnd;
        }
    }
}
