/*
 * Edits an area display screen. CreateFrom copies a stored AreaDisplayScreen into this form model,
 * the form binds input to the same properties, and MapTo writes the edited values back onto an
 * existing screen. AddError sets Status and Message for feedback. Show and Hide flags travel
 * alongside their values and decide on save whether each value is kept or stored as null, and
 * sleep hours use the text None in the form for a null on the screen.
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
    public class EditExchangeAreaScreenViewModel: EditScreenViewModel, IUserGuidanceModel
    {
        [RequiredLocalized]
        [LocalizedLabel(Labels.ExchangeRoomName)]
        [LocalizedHelp(Helps.ExchangeRoomName)]
        public string Name { get; set; }

        [LocalizedLabel(Labels.Booking)]
        [LocalizedHelp(Helps.Booking, Buttons.EditTime)]
        public bool BookingEnabled { get; set; }

        [LocalizedLabel(Labels.Rescheduling)]
        public bool ReschedulingEnabled { get; set; }

        [LocalizedLabel(Labels.PagingInterval)]
        [LocalizedHelp(Helps.PagingInterval)]
        public int PagingInterval { get; set; }

        public Status Status { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Always null; this screen fills the interface's Links member without offering any links.
        /// </summary>
        public Dictionary<string, string> Links { get { return null; } }

        public List<EditScreenIncludedRoomsViewModel> IncludedRooms { get; set; }

        public IFeatureToggle Wayfinding { get; set; }

        public bool SupportsInteractivity { get; set; }

        public void AddError(string message)
        {
            Status = Status.Error;
            Message = message;
        }

        /// <summary>
        /// Reads Language and DateTimeFormat through member access, so the screen must have both
        /// set or this throws. HideTitle and HideOwner are true whenever the stored alternative
        /// text is non-null, even when it is empty. Both feature toggles are resolved for the
        /// screen's tenant.
        /// </summary>
        public static EditExchangeAreaScreenViewModel CreateFrom(AreaDisplayScreen areaScreen)
        {
            return new EditExchangeAreaScreenViewModel
            {
                Id = areaScreen.Id,
                LanguageId = areaScreen.Language.Id,
                Logo = areaScreen.Logo,
                ShowLogo = areaScreen.HasLogo,
                BackgroundImage = areaScreen.BackgroundImage,
                ShowBackgroundImage = areaScreen.HasBackgroundImage,
                BackgroundColor = areaScreen.BackgroundColor,
                ShowBackgroundColor = areaScreen.HasBackgroundColor,
                FontColor = areaScreen.FontColor,
                ShowFontColor = areaScreen.HasFontColor,
                BackgroundImageFit = areaScreen.BackgroundImageFit,
                Name = areaScreen.Name,
                TimeZoneId = areaScreen.TimeZoneId,
                TimeFormat = areaScreen.DateTimeFormat.TimeFormat,
                DateFormat = areaScreen.DateTimeFormat.DateFormat,
                Style = areaScreen.Style,
                CustomStyle = areaScreen.CustomStyle,
                BookingEnabled = areaScreen.BookingEnabled,
                ReschedulingEnabled = areaScreen.ReschedulingEnabled,
                AlternativeMeetingTitle = areaScreen.AlternativeMeetingTitle.SafeTrim(true),
                AlternativeMeetingOwner = areaScreen.AlternativeMeetingOwner.SafeTrim(true),
                HideTitle = areaScreen.AlternativeMeetingTitle != null,
                HideOwner = areaScreen.AlternativeMeetingOwner != null,
                PagingInterval = areaScreen.PagingInterval,
                Wayfinding = Features.Wayfinding.AsFeatureToggle(areaScreen.Tenant),
                NightTime = Features.NightTime.AsFeatureToggle(areaScreen.Tenant),
                SleepStart = areaScreen.SleepStart ?? "None",
                SleepEnd = areaScreen.SleepEnd ?? "None",
            };
        }

        /// <summary>
        /// Copies only the editable settings onto the passed screen; Id and the feature toggles are
        /// not written back, so the caller supplies the screen already loaded.
        /// </summary>
        public void MapTo(AreaDisplayScreen areaDisplayScreen)
        {
            areaDisplayScreen.TimeZoneId = TimeZoneId;
            areaDisplayScreen.TimeFormat = TimeFormat;
            areaDisplayScreen.DateFormat = DateFormat;
            areaDisplayScreen.Name = Name;
            areaDisplayScreen.LanguageId = LanguageId;
            // A cleared Show flag saves null and discards the chosen value, e.g. ShowLogo false
            // with Logo set to a file name stores no logo.
            areaDisplayScreen.Logo = (ShowLogo) ? Logo : null;
            areaDisplayScreen.BackgroundImage = (ShowBackgroundImage) ? BackgroundImage : null;
            areaDisplayScreen.BackgroundColor = (ShowBackgroundColor) ? BackgroundColor : null;
            areaDisplayScreen.FontColor = (ShowFontColor) ? FontColor : null;
            // The fit setting follows the background image flag, so it is dropped together with
            // the image.
            areaDisplayScreen.BackgroundImageFit = ShowBackgroundImage ? BackgroundImageFit : null;
            // Style carries design and subdesign together and the parser splits it, so the form's
            // own CustomStyle is not written back.
            areaDisplayScreen.Style = Helpers.DesignSubdesignParser.DesignOf(Style);
            areaDisplayScreen.CustomStyle = Helpers.DesignSubdesignParser.SubDesignOf(Style);
            areaDisplayScreen.BookingEnabled = BookingEnabled;
            areaDisplayScreen.ReschedulingEnabled = ReschedulingEnabled;
            areaDisplayScreen.AlternativeMeetingTitle = (HideTitle) ? AlternativeMeetingTitle.SafeTrim(false) : null;
            areaDisplayScreen.AlternativeMeetingOwner = (HideOwner) ? AlternativeMeetingOwner.SafeTrim(false) : null;
            areaDisplayScreen.PagingInterval = PagingInterval;
            // Reverses the None substitution in CreateFrom: a stored null shows as None and saves
            // as null again, while a value such as 07 is kept.
            areaDisplayScreen.SleepStart = SleepStart == "None" ? null : SleepStart;
            areaDisplayScreen.SleepEnd = SleepEnd == "None" ? null : SleepEnd;
        }

        /// <summary>
        /// True when booking, rescheduling or both are enabled.
        /// </summary>
        public bool IsInteractive()
        {
            return BookingEnabled || ReschedulingEnabled;
        }
    }
}
