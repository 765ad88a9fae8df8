/*
 * Edit form model for a mobile booking screen that converts in both directions. CreateFrom turns a
 * MobileDisplayScreen into form values and derives the checkbox flags from which stored values are
 * set. MapTo writes the edited values back onto an existing screen, including fields inherited
 * from EditScreenViewModel. AddError switches the model into an error state with a message for
 * redisplay.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using SyreTor.Commons;
using SyreTor.Helpers;
using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.ViewData;
using RoomMate.Web.Helpers;
using SyreTor.MvcExtensions.Validation;
using RoomMate.Web.Validation;

namespace RoomMate.Web.Models
{
    public class EditExchangeMobileScreenViewModel : EditScreenViewModel, IUserGuidanceModel
    {
        [RequiredLocalized]
        [LocalizedLabel(Labels.BookingScreenName)]
        [LocalizedHelp(Helps.Help12)]
        public string Name { get; set; }

        public Status Status { get; set; }

        public string Message { get; set; }

        public Dictionary<string, string> Links => null;
        public void AddError(string message)
        {
            Status = Models.Status.Error;
            Message = message;
        }

        /// <summary>
        /// ShowLogo is true for any non-empty logo. HideTitle and HideOwner are true whenever the
        /// alternative text is non-null, so an empty stored string still loads as checked.
        /// </summary>
        public static EditExchangeMobileScreenViewModel CreateFrom(MobileDisplayScreen mobileScreen)
        {
            return new EditExchangeMobileScreenViewModel
            {
                Id = mobileScreen.Id,
                LanguageId = mobileScreen.Language.Id,
                Logo = mobileScreen.Logo,
                ShowLogo = !string.IsNullOrEmpty(mobileScreen.Logo),
                Name = mobileScreen.Name,
                TimeZoneId = mobileScreen.TimeZoneId,
                TimeFormat = mobileScreen.DateTimeFormat.TimeFormat,
                DateFormat = mobileScreen.DateTimeFormat.DateFormat,
                Style = mobileScreen.Style,
                CustomStyle = mobileScreen.CustomStyle,
                AlternativeMeetingTitle = mobileScreen.AlternativeMeetingTitle.SafeTrim(),
                AlternativeMeetingOwner = mobileScreen.AlternativeMeetingOwner.SafeTrim(),
                HideTitle = mobileScreen.AlternativeMeetingTitle != null,
                HideOwner = mobileScreen.AlternativeMeetingOwner != null,
            };
        }

        public void MapTo(MobileDisplayScreen mobileScreen)
        {
            mobileScreen.TimeZoneId = TimeZoneId;
            mobileScreen.TimeFormat = TimeFormat;
            mobileScreen.DateFormat = DateFormat;
            mobileScreen.Name = Name;
            mobileScreen.LanguageId = LanguageId;
            // An unchecked box clears the stored logo or alternative text to null, whatever the
            // text field holds. The combined Style value is split into design and sub-design.
            mobileScreen.Logo = ShowLogo ? Logo : null;
            mobileScreen.Style = DesignSubdesignParser.DesignOf(Style);
            mobileScreen.CustomStyle = DesignSubdesignParser.SubDesignOf(Style);
            // The trimToNull:false argument is relevant because CreateFrom derives HideTitle and
            // HideOwner from whether these stored values are null.
            mobileScreen.AlternativeMeetingTitle = HideTitle ? AlternativeMeetingTitle.SafeTrim(trimToNull:false) : null;
            mobileScreen.AlternativeMeetingOwner = HideOwner ? AlternativeMeetingOwner.SafeTrim(trimToNull:false) : null;
        }
    }
}
