using System;
using System.Collections.Generic;
using System.Globalization;

// Twins of 001_Web/src/Migrations/Legacy/*Entity.cs; columns as in Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    public class ActivationCodeEntity
    {
        public int Id { get; set; }
        public string Value { get; set; }
    }

    public class AppUserEntity
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string LanguageCode { get; set; }
        public bool ShowHelp { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }

    public class ConfirmedMeetingEntity
    {
        public int Id { get; set; }
        public string MeetingId { get; set; }
        public DateTimeOffset MeetingConfirmationTime { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }

    public class DefectOptionEntity
    {
        public int Id { get; set; }
        public int ExternalId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ConfirmationText { get; set; }
        public bool AllowCommentAtScreen { get; set; }
        public string Email { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        public List<RoomDefectOptionEntity> RoomDefectOptions { get; set; }
    }

    public class DisplayScreenEntity
    {
        public int Id { get; set; }
        public int ExternalId { get; set; }
        public string Type { get; set; }
        public int PagingInterval { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string AlternativeMeetingTitle { get; set; }
        public string AlternativeMeetingOwner { get; set; }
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
        public int? ConfirmationInAdvanceLimit { get; set; }
        public int? ConfirmationDeadlineLimit { get; set; }
        public bool? BookingEnabled { get; set; }
        public bool? ConfirmationEnabled { get; set; }
        public bool? ReschedulingEnabled { get; set; }
        public bool? PinCodeRequired { get; set; }
        public bool? ShowPastMeetings { get; set; }
        public int? FutureTime { get; set; }
        public int? RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        public List<RoomDefectOptionEntity> RoomDefectOptions { get; set; }
        public List<TagEntity> Tags { get; set; }
        public List<IncludedRoomEntity> IncludedRooms { get; set; }
        public List<ScreenInteractivityRecordEntity> ScreenInteractivityRecords { get; set; }
    }

    public class FeatureToggleEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool FeatureEnabled { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }

    public class IncludedRoomEntity
    {
        public List<IncludedRoomConfigurationEntity> IncludedRoomConfigurations { get; set; }
        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
    }

    public class IncludedRoomConfigurationEntity
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int IncludedRoomRoomAtDisplayId { get; set; }
        public int IncludedRoomDisplayScreenId { get; set; }
        public IncludedRoomEntity IncludedRoom { get; set; }
    }

    public class RawConfigurationEntity
    {
        public static String DateTimeOffsetSerializationFormat = "M/d/yyyy" + " h:mm:ss tt" + " zzz";

        public static string ConvertToDateTimeOffsetString(DateTime dateTime) => dateTime == DateTime.MinValue ? DateTimeOffset.MinValue.ToString(DateTimeOffsetSerializationFormat, CultureInfo.InvariantCulture) : ((DateTimeOffset)dateTime).ToString(DateTimeOffsetSerializationFormat, CultureInfo.InvariantCulture);

        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }

    public class RoomAnalyticsCollectorStateEntity
    {
        public DateTimeOffset LastRunAt { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
        public int RoomAtDisplayId { get; set; }
        public RoomAtDisplayEntity RoomAtDisplay { get; set; }
    }
}
