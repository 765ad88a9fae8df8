/*
 * Row type for the DisplayScreen table, carrying the settings of one screen: layout, paging, sleep
 * window, formats, style and colours, and the booking and confirmation switches. Settings declared
 * as nullable can be stored as null, unlike the plain bool and int fields. A screen belongs to one
 * tenant, may show one room through the optional RoomAtDisplayId, and owns its defect option
 * links, tags, included rooms and interactivity records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("DisplayScreen")]
    internal class DisplayScreenEntity
    {
        public int Id { get; set; }
        [Required]
        public int ExternalId { get; set; }
        [Required]
        public string Type { get; set; }
        public int PagingInterval { get; set; }
        [Required]
        public string Name { get; set; }
        public string Title { get; set; }
        public string AlternativeMeetingTitle { get; set; }
        public string AlternativeMeetingOwner { get; set; }
        /// <summary>
        /// SleepStart and SleepEnd are stored as plain strings, so the column enforces no time
        /// format.
        /// </summary>
        public string SleepStart { get; set; }
        public string SleepEnd { get; set; }
        public bool IsActive { get; set; }
        public string TimeFormat { get; set; }
        public string DateFormat { get; set; }
        public string TimeZoneId { get; set; }
        public string Style { get; set; }
        public string CustomStyle { get; set; }
        public int LanguageId { get; set; }
        public DateTimeOffset LastModifiedTime { get; set; }
        public bool HasSentIdleMail { get; set; }
        public bool EnableFrameColor { get; set; }
        public int FrameColorIntensity { get; set; }
        public string Logo { get; set; }
        public string BackgroundImage { get; set; }
        public string BackgroundImageFit { get; set; }
        public string FontColor { get; set; }
        public string BackgroundColor { get; set; }
        public bool? IsEnabled { get; set; }
        public bool? ShowRoomImage { get; set; }
        public bool? ShowMeetinglistButton { get; set; }
        /// <summary>
        /// These limits and FutureTime are nullable integers; this type fixes no unit or range for
        /// them.
        /// </summary>
        public int? ConfirmationInAdvanceLimit { get; set; }
        public int? ConfirmationDeadlineLimit { get; set; }
        public bool? BookingEnabled { get; set; }
        public bool? ConfirmationEnabled { get; set; }
        public bool? ReschedulingEnabled { get; set; }
        public bool? PinCodeRequired { get; set; }
        public bool? ShowPastMeetings { get; set; }
        public int? FutureTime { get; set; }
        /// <summary>
        /// Nullable, so a screen may have no room; the repository leaves RoomAtDisplay null when
        /// the source screen has no RoomId.
        /// </summary>
        public int? RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        /// <summary>
        /// Each link is a RoomDefectOptionEntity keyed by (DisplayScreenId, DefectOptionId) that
        /// carries this screen's own Enabled and IsTriggered flags for the option.
        /// </summary>
        public List<RoomDefectOptionEntity> RoomDefectOptions { get; set; }
        public List<TagEntity> Tags { get; set; }
        /// <summary>
        /// Join rows to rooms, keyed by (DisplayScreenId, RoomAtDisplayId) in the storage context,
        /// so a room can be included once per screen.
        /// </summary>
        public List<IncludedRoomEntity> IncludedRooms { get; set; }
        public List<ScreenInteractivityRecordEntity> ScreenInteractivityRecords { get; set; }
    }
}
