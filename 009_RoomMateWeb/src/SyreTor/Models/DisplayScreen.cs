/*
 * Holds one display screen's settings and turns them into the data a screen shows and the room
 * commands it accepts. The licence on the screen's tenant decides whether items are fetched and
 * which interaction features take effect. GetDisplayDataAsync numbers and relabels the subclass's
 * items and pairs them with a ScreenInfo built from these settings. ExecuteCommandAsync checks the
 * room, runs a book, cancel, confirm, end or reschedule step against its Exchange calendar items,
 * then refreshes the appointment cache and records successful commands. An authorization failure
 * during a command is stored per screen id and later forces a screen refresh from
 * GetDisplayDataAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using ExchangeWebServicesAbstractions;

using Microsoft.Exchange.WebServices.Data;

using Newtonsoft.Json;

using Tallerel;
using Tallerel.Localization;

using CalteRo;

using SyreTor.Commons.Cryptography;
using SyreTor.Commons.Utils;
using SyreTor.Localization;
using SyreTor.Services;
using SyreTor.ViewData;

using RoomMate.Web.Analytics;
using RoomMate.Web.Data;
using RoomMate.Web.Domain;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;

namespace SyreTor.Models {
    public abstract class DisplayScreen {
        /// <summary>
        /// Also used by GetScreenInfo when PagingInterval is zero, so both an unset and a zero
        /// interval reach the screen as 20.
        /// </summary>
        public const int DefaultPagingInterval = 20;
        public static int ScreenDisplayActiveMeetingMinutes = 15;

        /// <summary>
        /// Shared by every screen and thread, keyed by culture name plus date and time pattern, so
        /// screens with the same custom formats reuse one read-only CultureInfo.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CultureInfo> CustomCultures = new ConcurrentDictionary<string, CultureInfo>();

        /// <summary>
        /// Null means the default interval; the setter never stores DefaultPagingInterval itself.
        /// </summary>
        private int? _pagingInterval;
        private string _style;
        private string _customStyle;

        private const string DefaultStyleName = "Orion";
        private const string DefaultCustomStyleName = "Base";

        /// <summary>
        /// Every screen starts with the default time zone and language, an empty logo and the
        /// default styles; object initialisers or data loading may overwrite them afterwards.
        /// </summary>
        protected DisplayScreen() {
            TimeZoneId = Defaults.TimeZone.Id;
            LanguageId = Defaults.Language.Id;
            Logo = "";
            Style = DefaultStyleName;
            CustomStyle = DefaultCustomStyleName;
        }

        public Tenant Tenant { get; set; }

        public int Id { get; set; }

        public virtual string Name { get; set; }

        public string Title { get; set; }

        public string AlternativeMeetingTitle { get; set; }

        public string AlternativeMeetingOwner { get; set; }

        public string SleepStart { get; set; }
        
        public string SleepEnd { get; set; }

        public int PagingInterval {
            get {
                if (!_pagingInterval.HasValue) {
                    return DefaultPagingInterval;
                }
                return _pagingInterval.Value;
            }
            // Setting 20 stores null, and the getter turns null back into 20. Any other value,
            // including 0 or a negative number, is stored as given.
            set { _pagingInterval = value == DefaultPagingInterval ? (int?) null : value; }
        }

        public string TimeFormat { get; set; }

        public string DateFormat { get; set; }

        public abstract DisplayScreenType Type { get; }

        public string TimeZoneId { get; set; }

        public TimeZoneInfo TimeZone {
            // Looked up again on each read, so changing TimeZoneId takes effect at once for
            // booking, conflict messages and ScreenInfo times.
            get { return TimeZoneInfoHelper.FindSystemTimeZoneById(TimeZoneId); }
        }

        public bool IsTrial {
            get {
                // Because && binds tighter than ||, a screen is in trial when it is configured as
                // interactive with zero interactivity licences, or when the screen type has zero
                // licences at all.
                var license = ScreenTypeLicense;
                return license.NumberOfInteractivityLicenses == 0 && ConfiguredInteractionFeatures.IsInteractive || license.NumberOfLicenses == 0;
            }
        }

        public abstract bool IsActive { get; }

        public bool IsLicensed {
            get {
                // Interactive screens are judged only on interactivity licences. Otherwise a
                // screen type with licences is licensed while RemainingLicenses is not negative,
                // and one with zero licences also counts as licensed, which is the case IsTrial
                // reports.
                if (ConfiguredInteractionFeatures.IsInteractive) {
                    return IsInteractivityLicensed;
                }
                var license = ScreenTypeLicense;
                return license.NumberOfLicenses > 0 && license.RemainingLicenses >= 0 || license.NumberOfLicenses == 0;
            }
        }

        public bool IsInteractivityLicensed {
            get {
                var license = ScreenTypeLicense;
                // Same rule as IsLicensed, applied to interactivity licences: licensed while
                // RemainingInteractivityLicenses stays at or above zero, or when there are none.
                return license.NumberOfInteractivityLicenses > 0 && license.RemainingInteractivityLicenses >= 0 || license.NumberOfInteractivityLicenses == 0;
            }
        }

        public bool InteractivityEnabled {
            get { return EffectiveInteractionFeatures.IsInteractive; }
        }

        /// <summary>
        /// The base screen reports a default feature set; subclasses override this to supply the
        /// screen's configured features.
        /// </summary>
        public virtual RoomInteractionFeatures ConfiguredInteractionFeatures {
            get { return new RoomInteractionFeatures(); }
        }

        public RoomInteractionFeatures EffectiveInteractionFeatures {
            get {
                // Booking, confirmation and rescheduling survive only when interactivity is
                // licensed. PinCodeRequired passes through unchanged.
                var features = new RoomInteractionFeatures {
                    BookingEnabled = IsInteractivityLicensed && ConfiguredInteractionFeatures.BookingEnabled,
                    ConfirmationEnabled = IsInteractivityLicensed && ConfiguredInteractionFeatures.ConfirmationEnabled,
                    ReschedulingEnabled = IsInteractivityLicensed && ConfiguredInteractionFeatures.ReschedulingEnabled,
                    PinCodeRequired = ConfiguredInteractionFeatures.PinCodeRequired
                };
                // Both confirmation limits drop to 0 when confirmation is off, whether it was
                // switched off in the configuration or by the licence.
                features.ConfirmationDeadlineLimit = features.ConfirmationEnabled
                    ? ConfiguredInteractionFeatures.ConfirmationDeadlineLimit
                    : 0;
                features.ConfirmationInAdvanceLimit = features.ConfirmationEnabled
                    ? ConfiguredInteractionFeatures.ConfirmationInAdvanceLimit
                    : 0;
                return features;
            }
        }

        public CultureInfo Culture {
            get {
                // A culture built from the custom patterns is used when either DateFormat or
                // TimeFormat is set. DateTimeFormat fills in the unset side from the language, so
                // a lone custom time format still keeps the language's date pattern.
                if (HasCustomDateFormat() || HasCustomTimeFormat()) {
                    return GetCustomCulture(Language, DateTimeFormat);
                }
                return Language.Culture;
            }
        }

        public string Style {
            get {
                // An empty stored style also falls back to the default, so clearing the value
                // cannot leave the screen without a style.
                if (string.IsNullOrEmpty(_style)) {
                    return DefaultStyleName;
                }
                return _style;
            }
            set { _style = value; }
        }

        public string CustomStyle {
            get {
                if (string.IsNullOrEmpty(_customStyle)) {
                    return DefaultCustomStyleName;
                }
                return _customStyle;
            }
            set { _customStyle = value; }
        }

        public DesignStyle DesignStyle {
            get { return new DesignStyle(Style, CustomStyle); }
        }

        public Language Language {
            // Single throws when LanguageId matches no entry in Language.Languages or more than
            // one.
            get { return Language.Languages.Single(l => l.Id == LanguageId); }
        }

        public int LanguageId { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public bool HasSentIdleMail { get; set; }

        public DisplayLiveness Liveness {
            // Unlike IsFirstAccess, this does not check Tenant for null.
            get { return Tenant.GetDisplayLiveness(this); }
        }

        public bool IsFirstAccess {
            get {
                if (Tenant == null) {
                    return false;
                }
                // A LastAccessedTime still at DateTime's default value means the screen has never
                // been reached. GetDisplayDataAsync updates liveness on every fetch.
                return Tenant.GetDisplayLiveness(this).LastAccessedTime == default(DateTime);
            }
        }

        public bool EnableFrameColor { get; set; }

        public int FrameColorIntensity { get; set; }

        public string Logo { get; set; }

        public bool HasLogo {
            get { return !String.IsNullOrEmpty(Logo); }
        }

        public string BackgroundImage { get; set; }

        public bool HasBackgroundImage {
            get { return !String.IsNullOrEmpty(BackgroundImage); }
        }

        public string BackgroundImageFit { get; set; }

        public string FontColor { get; set; }

        public bool HasFontColor {
            get { return !String.IsNullOrEmpty(FontColor); }
        }

        public string BackgroundColor { get; set; }

        public bool HasBackgroundColor {
            get { return !String.IsNullOrEmpty(BackgroundColor); }
        }


        public DateTimeFormat DateTimeFormat {
            get {
                var dateFormat = DateFormat;
                if (string.IsNullOrEmpty(dateFormat)) {
                    // When no custom pattern is set, the language's long date pattern is used with
                    // each single quote prefixed by a backslash. The result feeds both the custom
                    // culture key and ScreenInfo.TimeInfo.
                    dateFormat = Language.Culture.DateTimeFormat.LongDatePattern.Replace("'", @"\'");
                }

                var timeFormat = TimeFormat;
                if (string.IsNullOrEmpty(timeFormat)) {
                    // The time side falls back to the language's short time pattern, escaped the
                    // same way.
                    timeFormat = Language.Culture.DateTimeFormat.ShortTimePattern.Replace("'", @"\'");
                }

                return new DateTimeFormat(dateFormat, timeFormat);
            }
        }

        protected ScreenTypeLicence ScreenTypeLicense {
            // Depends on the abstract Type, so each subclass is checked against the licence of its
            // own screen type.
            get { return Tenant.License.GetLicenseByScreenType(Type); }
        }

        /// <summary>
        /// Returns an empty string when the command is allowed; otherwise it returns a localized
        /// message with the screen Id as the argument. The checks run in order, so a screen with
        /// interactivity off reports that before any per-feature message. Confirm and Cancel share
        /// the confirmation switch; EndNow and Reschedule share the rescheduling switch.
        /// </summary>
        public string ValidateCommand(RoomInteractionCommand command) {
            if (!(InteractivityEnabled)) {
                return Localize(ScreenTexts.InteractivityDisabledForTheScreen.AsLocalizable(), Id);
            }
            if (!EffectiveInteractionFeatures.BookingEnabled && command.Type == RoomInteractionType.Book) {
                return Localize(ScreenTexts.BookingDisabledForTheScreen.AsLocalizable(), Id);
            }
            if (!(EffectiveInteractionFeatures.ConfirmationEnabled) && (command.Type == RoomInteractionType.Confirm
                || command.Type == RoomInteractionType.Cancel)) {
                return Localize(ScreenTexts.ConfirmationDisabledForTheScreen.AsLocalizable(), Id);
            }

            if (!(EffectiveInteractionFeatures.ReschedulingEnabled) && (command.Type == RoomInteractionType.EndNow || command.Type == RoomInteractionType.Reschedule)) {
                return Localize(ScreenTexts.ReschedulingDisabledForTheScreen.AsLocalizable(), Id);
            }

            return string.Empty;
        }

        public virtual async Task<RoomInteractionResult> ExecuteCommandAsync(RoomInteractionCommand command) {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            Log.Info(UncategorizedLogEvents.Uncategorized_334, $"Executing {command}");

            // Runs before the try, so an exception here skips the cache refresh and the logging in
            // the finally block.
            var room = GetRoomById(command.RoomId);
            bool succeeded = true;
            string newAppointmentId = null;
            try {
                // Rooms this screen is not associated with are rejected as an ArgumentException.
                // That lands in the catch below and comes back as a generic failure result.
                if (!IsAssociatedWith(room)) {
                    throw new ArgumentException(@"Command must represent a room that this screen is associated with", nameof(command));
                }

                RoomInteractionResult result;
                switch (command.Type) {
                    case RoomInteractionType.Book:
                        if (command.Duration <= 0) {
                            throw new ArgumentException(@"Command must include a positive Duration", nameof(command));
                        }
                        (result, newAppointmentId) = await BookAsync(room, command.Duration);
                        break;
                    case RoomInteractionType.Cancel:
                        if (string.IsNullOrEmpty(command.MeetingId)) {
                            throw new ArgumentException(@"Command must include a MeetingId", nameof(command));
                        }
                        result = Cancel(room, command.MeetingId);

                        break;
                    case RoomInteractionType.Confirm:
                        if (string.IsNullOrEmpty(command.MeetingId)) {
                            throw new ArgumentException(@"Command must include a MeetingId", nameof(command));
                        }
                        result = Confirm(command.MeetingId);

                        break;
                    case RoomInteractionType.EndNow:
                        if (string.IsNullOrEmpty(command.MeetingId)) {
                            throw new ArgumentException(@"Command must include a MeetingId", nameof(command));
                        }
                        result = EndNow(room, command.MeetingId);

                        break;
                    case RoomInteractionType.Reschedule:
                        if (string.IsNullOrEmpty(command.MeetingId)) {
                            throw new ArgumentException(@"Command must include a MeetingId", nameof(command));
                        }
                        if (command.Duration <= 0) {
                            throw new ArgumentException(@"Command must include a positive Duration", nameof(command));
                        }

                        result = await RescheduleAsync(room, command.Duration, command.MeetingId);

                        break;
                    default:
                        // An unknown command type is a failure result, not an exception, so it is
                        // logged as a failed command and not recorded.
                        result = RoomInteractionResult.Fail(@"Command not defined: " + command.Type);
                        break;
                }

                succeeded = result.Type == RoomInteractionResultType.Success;
                if (!succeeded) {
                    Log.Error(UncategorizedLogEvents.Uncategorized_340, $"{command} failed with the folllowing message: {result.MessageText}");
                }
                return result;
            }
            catch (Exception ex) {
                // Exceptions from the checks above and from Exchange calls all end here, so
                // callers receive a failure result and never an exception.
                succeeded = false;

                ServiceErrorInterpretation interpretation = new ServiceErrorInterpretation(ex, Tenant.GetDataSource());
                // For authorization failures the screen id is marked as an observed issue.
                // GetDisplayDataAsync picks that up to force a refresh, and the user gets a
                // dedicated message.
                if (interpretation.ErrorType == ServiceErrorType.AuthorizationFailed) {
                    Tenant.GetAuthorizationIssues().AddObservedIssue(Id);
                    var l = Localizer.CreateLocalizer(Language.LanguageCode);
                    return RoomInteractionResult.Fail(l.Localize(ScreenTexts.RoomInteractionResult_Fail_3.AsLocalizable()));
                }

                Log.Error(UncategorizedLogEvents.Uncategorized_341, $"RoomDisplay with id '{Id}' encountered an error while executing command '{command.Type}': ", ex);
                var l2 = Localizer.CreateLocalizer(Language.LanguageCode);
                return RoomInteractionResult.Fail(l2.Localize(ScreenTexts.RoomInteractionResult_Fail_0.AsLocalizable()));
            }
            finally {
                // Runs on success and on failure, so the cached appointments for the room are
                // reloaded after every attempted change.
                await IoC.Resolve<IAppointmentCache>().StoreAppointmentsInCacheAsync(this, room);

                if (succeeded) {
                    if (command.Type == RoomInteractionType.Book && newAppointmentId == null) {
                        Log.Error(UncategorizedLogEvents.Uncategorized_342, "Expected an appointment id to have created when Book command succeeds");
                    }
                    if (newAppointmentId != null) {
                        // Writes the booked appointment id back into the caller's command object,
                        // so the record and any later use of the command see the new meeting.
                        command.MeetingId = newAppointmentId;
                    }
                    IoC.Resolve<IDataRepository>().AddScreenInteractivity(this,new InteractivityRecord {
                        RecordedAt = SystemTime.UtcNow(),
                        RoomAddress = room.Address,
                        CommandType = command.Type,
                        Duration = command.Duration > 0 ? command.Duration : (int?)null,
                        AppointmentId = command.MeetingId
                    });
                }
                Log.Info(UncategorizedLogEvents.Uncategorized_335, $"Executed {command} in {sw.ElapsedMilliseconds} ms. with {(succeeded ? "success" : "failure")}");
            }
        }

        /// <summary>
        /// Overridable lookup used only by ExecuteCommandAsync; LoadRoom always goes straight to
        /// the tenant.
        /// </summary>
        protected virtual RoomAtDisplay GetRoomById(int id) {
            return Tenant.GetRoomById(id);
        }

        private async Task<Tuple<RoomInteractionResult, string>> BookAsync(RoomAtDisplay room, int duration) {
            var newAppointment = Tenant.CreateAppointment(room.ExchangeFolderId);
            newAppointment.Subject = Localize(ScreenTexts.Busy.AsLocalizable());
            var utcStart = SystemTime.UtcNow();
            // The end is the current UTC time plus the requested minutes, passed through
            // RoundToLowestQuarterHour. The same UTC pair is then expressed in the screen's time
            // zone for the appointment.
            var utcEnd = utcStart.AddMinutes(duration).RoundToLowestQuarterHour();
            var utcRange = DateTimeRangeWithZone.FromUtc(utcStart, utcEnd, TimeZone);
            newAppointment.StartTimeZone = TimeZone;
            newAppointment.Start = utcRange.ZonedStart.LocalTime;

            // EWS supports EndTimeZone only from Exchange 2010 on, so setting it against an
            // Exchange 2007 SP1 service would fail.
            if (newAppointment.Service.RequestedServerVersion != ExchangeVersion.Exchange2007_SP1) {
                newAppointment.EndTimeZone = TimeZone;
            }

            newAppointment.End = utcRange.ZonedEnd.LocalTime;

            // The conflict check uses the UTC range, while the appointment's start and end were
            // set as local times in the screen's zone.
            var conflict = await CanBookAsync(room, newAppointment, new DateTimeRange(utcStart, utcEnd));

            if (conflict == DateTimeRange.EMPTY) {
                newAppointment.Save(room.ExchangeFolderId);
                string newId = newAppointment.Id.UniqueId;
                // A booking made at the screen is marked as confirmed immediately after it is
                // saved, using the id Exchange assigned on save.
                Confirm(newId);
                return new Tuple<RoomInteractionResult, string>(RoomInteractionResult.Success, newId);
            }
            // When the range overlaps a meeting, nothing is saved, the new id is null and the
            // message names the conflicting period.
            return new Tuple<RoomInteractionResult, string>
                (RoomInteractionResult.Fail(Localize(ScreenTexts.PleaseTryAnotherRoom_1.AsLocalizable(), GetFormatedConflictDate(conflict))), 
                null);
        }

        private string GetFormatedConflictDate(DateTimeRange conflict)
        {
            // The conflict range coming from CanBookAsync is already converted to the screen's
            // zone. It is formatted against the current time in that zone and localized with the
            // screen's culture.
            var dateConflict = new DateTimeRangeWithZone(conflict.Start, conflict.End, TimeZone);
            var isTodayFormatter = new DisplayPeriodStringFormater(Culture, dateConflict, SystemTime.DateTimeNow(TimeZone));
            return isTodayFormatter.PeriodString;
        }


        private RoomInteractionResult Cancel(RoomAtDisplay room, string meetingId) {
            try {
                // A meeting that is already confirmed is left alone, but the caller still gets
                // Success, so a cancel that arrives after a confirm is silently ignored.
                if (Tenant.IsMeetingConfirmed(meetingId)) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_336, $"An attempt was made to Cancel meeting with id: {meetingId}, but the meeting has already been confirmed. Ignoring the Cancel command.");
                    return RoomInteractionResult.Success;
                }

                var appointmentToCancel = Tenant.Load(room.ExchangeFolderId, new ItemId(meetingId));
                room.Cancel(appointmentToCancel);
            }
            catch (ServiceResponseException ex) {
                // Only an item-not-found error is absorbed and reported as Success. Any other
                // service error propagates to ExecuteCommandAsync's catch.
                if (ex.ErrorCode != ServiceError.ErrorItemNotFound) {
                    throw;
                }
                Log.Error(UncategorizedLogEvents.Uncategorized_337, $"When attempting to cancel an appointment, it was not found. Must have already been cancelled. Id: {meetingId}", ex);
            }
            return RoomInteractionResult.Success;
        }

        private RoomInteractionResult Confirm(string meetingId) {
            // Confirmation is stored on the tenant by meeting id only, with no Exchange update.
            // The result carries a localized confirmation text.
            Tenant.MarkMeetingAsConfirmed(meetingId);
            return new RoomInteractionResult {
                Type = RoomInteractionResultType.Success,
                MessageText = Localize(ScreenTexts.MeetingConfirmed.AsLocalizable())
            };
        }

        private RoomInteractionResult EndNow(RoomAtDisplay room, string meetingId) {
            // The meeting's end is moved to now and written with AlwaysOverwrite, so server-side
            // changes made in between are overwritten, and no notices are sent to attendees.
            var appointment = Tenant.Load(room.ExchangeFolderId, new ItemId(meetingId));
            var utcEnd = SystemTime.UtcNow();
            appointment.UpdateEndTime(utcEnd);
            appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
            return RoomInteractionResult.Success;
        }

        private async Task<RoomInteractionResult> RescheduleAsync(RoomAtDisplay room, int duration, string meetingId) {
            var appointment = Tenant.Load(room.ExchangeFolderId, new ItemId(meetingId));

            // The start stays as it is; the new end is the start plus the requested minutes,
            // passed through RoundToNearestQuarterHour.
            var utcRange = new DateTimeRange(appointment.Start, appointment.Start.AddMinutes(duration).RoundToNearestQuarterHour());
            
            // Passes the meeting itself, so CanBookAsync skips it by id and it cannot conflict
            // with its own current time slot.
            var conflict = await CanBookAsync(room, appointment, utcRange);

            if (conflict == DateTimeRange.EMPTY) {
                appointment.UpdateEndTime(utcRange.End); // only when there is room: a calendar that hands out its own item (Demo) keeps what is set
                appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                return RoomInteractionResult.Success;
            }
            // Unlike BookAsync, the conflict is reported with the range's ToTimeString.
            return RoomInteractionResult.Fail(Localize(ScreenTexts.PleaseTryAnotherRoom_0.AsLocalizable(), conflict.ToTimeString()));
        }

        private async Task<DateTimeRange> CanBookAsync(RoomAtDisplay room, AppointmentBase appointment, DateTimeRange desiredPeriodUtc) {
            // A new, unsaved appointment has no Id, so the empty string is used; no fetched
            // appointment is excluded unless one has an empty id.
            var id = appointment.Id != null ? appointment.Id.ToString() : "";
            var appointmentStart = desiredPeriodUtc.Start;
            var appointmentEnd = desiredPeriodUtc.End;
            // Only today's appointments for the room are checked, and their Start and End are
            // compared directly with the desired UTC range.
            var todaysAppointments = await room.FetchTodaysAppointmentsAsync(this);
            var conflict = todaysAppointments
                .Where(appt => appt.Id != id)
                .FirstOrDefault(appt =>
                {
                    // With a desired period of 10:00–10:30, 09:45–10:15 conflicts here,
                    // 10:15–10:45 on the next line, and 10:00–10:30 or 10:10–10:20 on the last.
                    // Meetings such as 09:30–10:00 or 10:30–11:00 only touch the edges and pass.
                    if (appt.Start < appointmentStart && appt.End > appointmentStart) return true;
                    if (appt.Start < appointmentEnd && appt.End > appointmentEnd) return true;
                    return appt.Start >= appointmentStart && appt.End <= appointmentEnd; // also a meeting with the same start or end
                });

            // DateTimeRange.EMPTY signals that there is no conflict. Otherwise the first
            // conflicting meeting's times are treated as UTC and converted to the screen's zone
            // for the message.
            return conflict == null ? DateTimeRange.EMPTY : new DateTimeRange(TimeZoneInfo.ConvertTimeFromUtc(conflict.Start, TimeZone), TimeZoneInfo.ConvertTimeFromUtc(conflict.End, TimeZone));
        }

        public async Task<DisplayData> GetDisplayDataAsync() {
            // A screen that is inactive, unlicensed or under an expired licence gets an empty item
            // list but still a full ScreenInfo.
            var items = CanBeActivated() 
                ? (await GetDisplayItemsAsync()).ToList() 
                : new DisplayItem[] { }.ToList();

            // Records this fetch as the screen's latest access before the ScreenInfo is built.
            Tenant.UpdateDisplayLiveness(this);
            var info = GetScreenInfo();
            var isTrial = IsTrial;
            var itemCount = 1;

            foreach (var item in items) {
                // Sequence numbers start at 1 and follow the order the subclass returned the items
                // in.
                item.SequenceNumber = itemCount++;

                // Alternatives are applied before the trial tag, so even a replacement title
                // carries the tag.
                SetAlternatives(item, info);
                if (isTrial) {
                    item.Title = "[TRIAL] " + item.Title;
                    item.NextTitle = "[TRIAL]" + item.NextTitle;
                }
            }

            var authorizationIssue = Tenant.GetAuthorizationIssues().GetIssue(Id);

            // An issue observed during a command forces a refresh at once. Any other recorded
            // issue is rechecked, and only once authorization verifies again is the refresh forced
            // and the issue removed. Until then the stored modification time is kept.
            if (authorizationIssue != AuthorizationIssue.None) {
                if (authorizationIssue == AuthorizationIssue.Observed) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_338, "Authorization issues were detected. This indicates that service account rights have been revoked. Forcing a screen refresh. Screen id: " + Id);

                    // Replacing the stored modification time with the current time is what forces
                    // the screen to refresh.
                    info.LastModifiedTime = DateTime.Now.ToString();
                } else if (await Tenant.VerifyInteractitivyAuthorization(this)) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_339, "Previous authorization issues were rectified. This indicates that the service account have been given proper rights. Forcing a screen refresh. Screen id: " + Id);

                    info.LastModifiedTime = DateTime.Now.ToString();
                    Tenant.GetAuthorizationIssues().Remove(Id);
                }
            }

            var data = new DisplayData {
                ScreenInfo = info,
                Items = items
            };

            return data;
        }

        private void SetAlternatives(DisplayItem item, ScreenInfo info) {
            // The alternative title replaces the current and next titles of every item, private or
            // not. Without one, only private meetings get the localized private text, in the
            // screen's language.
            if (info.AlternativeMeetingTitle != null) {
                item.Title = info.AlternativeMeetingTitle;
                item.NextTitle = info.AlternativeMeetingTitle;
            }
            else {              
                if (item.IsPrivate) {
                  item.Title = Localizer.CreateLocalizer(info.TimeInfo.LanguageCode).Localize(ScreenTexts.Private.AsLocalizable());
                }
                if (item.NextIsPrivate) {
                    item.NextTitle = Localizer.CreateLocalizer(info.TimeInfo.LanguageCode).Localize(ScreenTexts.Private.AsLocalizable());
                }
            }

            // An alternative owner also clears the owner's e-mail, mobile and phone. For the next
            // meeting only the name is replaced.
            if (info.AlternativeMeetingOwner != null) {
                item.Owner = info.AlternativeMeetingOwner;
                item.OwnerEmail = string.Empty;
                item.OwnerMobile = string.Empty;
                item.OwnerPhone = string.Empty;
                item.NextOwner = info.AlternativeMeetingOwner;
            }
        }

        public ScreenInfo GetScreenInfo() {
            // The date is formatted in the screen's time zone with the same pattern and culture
            // that are sent in TimeInfo.
            var date = SystemTime.DateTimeNow(TimeZone).ToString(DateTimeFormat.DateFormat, Culture);

            var screenSecurity = GetScreenSecurity();
            if (!string.IsNullOrEmpty(screenSecurity.PinCode)) {
                // A non-empty pin code is replaced with the value returned by
                // clsCrypto.sha256encrypt before it goes into the ScreenInfo.
                screenSecurity.PinCode = clsCrypto.sha256encrypt(screenSecurity.PinCode);
            }

            return new ScreenInfo {
                AlternativeMeetingOwner = AlternativeMeetingOwner.SafeTrim(true),
                AlternativeMeetingTitle = AlternativeMeetingTitle.SafeTrim(true),
                CanBeActivated = CanBeActivated(),
                CustomerName = Tenant.License.CustomerName,
                DefectOptions = GetDefectOptions(),
                Display21Features = GetFeatures(),
                FrameColorIntensity = FrameColorIntensity,
                IsFrameColorEnabled = EnableFrameColor,
                IsTrial = IsTrial,
                LastModifiedTime = LastModifiedTime.ToString(),
                NightTime = GetNightTimeInfo(),
                Paging = PagingInterval == 0 ? DefaultPagingInterval : PagingInterval,
                ScreenDetail = GetDetail(),
                ScreenSecurity = screenSecurity,
                ScreenVisibility = GetScreenVisibility(),
                TimeInfo = new ScreenTimeInfo {
                    TimeFormat = DateTimeFormat.TimeFormat,
                    DateFormat = DateTimeFormat.DateFormat,
                    LanguageCode = Language.LanguageCode,
                    SeedTime = SeedTime.GetSeed(TimeZone),
                    Time = SystemTime.GetTime(SystemTime.DateTimeNow(TimeZone), Culture),
                    Date = date
                },
                TimeStamp = DateTime.Now.ToString(),
                Type = Type.ToString(),
                QbicScreen = Features.QbicScreens.FeatureEnabled(Tenant)
            };
        }

        protected virtual Display21Features GetFeatures() {
            return new Display21Features {
                DefectReportingInOrionDesign = true,
                MeetingsTodayInOrionDesign = true
            };
        }

        /// <summary>
        /// Night time is sent only when the NightTime feature is on for the tenant and both
        /// SleepStart and SleepEnd are non-empty; otherwise it is null.
        /// </summary>
        protected virtual NightTimeInfo GetNightTimeInfo() {

            if (!HasNightTimeInfo()) {
                return null;
            }

            return new NightTimeInfo(SleepStart, SleepEnd);
        }

        bool HasNightTimeInfo() {
            return Features.NightTime.FeatureEnabled(Tenant) &&
                !string.IsNullOrEmpty(SleepStart) && !string.IsNullOrEmpty(SleepEnd);
        }

        protected virtual List<RoomDefectOptionViewModel> GetDefectOptions() {
            return new List<RoomDefectOptionViewModel>();
        }

        protected virtual ScreenSecurity GetScreenSecurity() {
            return new ScreenSecurity();
        }

        protected ScreenDetail GetDetail(RoomAtDisplay room) {
            // The screen's time zone is set on the room's display model before name, image,
            // description and capacity are copied; the logo comes from the screen, not the room.
            var resourceModel = room.GetDisplayModel(Tenant);
            resourceModel.TimeZoneInfo = TimeZone;
            return new ScreenDetail
            {
                Name = resourceModel.Name,
                ImagePath = resourceModel.ImagePath,
                Description = resourceModel.Description,
                Capacity = resourceModel.Capacity,
                Logo = Logo
            };
        }

        /// <summary>
        /// Supplies ScreenInfo.ScreenDetail; subclasses can build it from a room via
        /// GetDetail(RoomAtDisplay).
        /// </summary>
        protected abstract ScreenDetail GetDetail();

        protected virtual ScreenVisibility GetScreenVisibility() {
            return new ScreenVisibility();
        }

        protected ILocalizer CreateLocalizer() {
            return Localizer.CreateLocalizer(Culture);
        }

        protected string Localize(Localizable localizable, params object[] args) {
            // Every argument is turned into a string with ToString, so a null argument throws a
            // NullReferenceException.
            return CreateLocalizer().Localize(localizable, args.Select(a => a.ToString()).ToArray());
        }

        protected RoomAtDisplay LoadRoom(int id) {
            return Tenant.GetRoomById(id);
        }

        private bool CanBeActivated() {
            // An expired tenant licence blocks activation even for an active, licensed screen.
            if (Tenant.License.IsExpired) {
                return false;
            }
            return IsActive && IsLicensed;
        }

        private bool HasCustomDateFormat() {
            return !string.IsNullOrEmpty(DateFormat);
        }

        private bool HasCustomTimeFormat() {
            return !String.IsNullOrEmpty(TimeFormat);
        }

        private static CultureInfo GetCustomCulture(Language language, DateTimeFormat dateTimeFormat) {
            // For example, culture en-US with date pattern dd.MM.yyyy and time pattern HH:mm gives
            // the key "en-US-dd.MM.yyyy-HH:mm".
            var cultureKey = string.Format("{0}-{1}-{2}", language.Culture.Name, dateTimeFormat.DateFormat, dateTimeFormat.TimeFormat);
            CultureInfo customCulture;
            if (!CustomCultures.TryGetValue(cultureKey, out customCulture)) {
                // The culture is built before GetOrAdd runs. When two threads race, both may build
                // one, but only the first one stored is returned to every caller, wrapped
                // read-only so the shared instance cannot be changed.
                customCulture = CustomCultures.GetOrAdd(cultureKey, CultureInfo.ReadOnly(CultureBuilder.BuildFrom(language.Culture.Name, dateTimeFormat.DateFormat, dateTimeFormat.TimeFormat)));
            }
            return customCulture;
        }

        /// <summary>
        /// Called by GetDisplayDataAsync only when the screen can be activated.
        /// </summary>
        public abstract Task<IEnumerable<DisplayItem>> GetDisplayItemsAsync();

        public abstract IEnumerable<int> GetAssociatedRoomsIds();

        /// <summary>
        /// Guards ExecuteCommandAsync: a command for a room outside this screen's rooms ends as a
        /// failure result.
        /// </summary>
        public abstract bool IsAssociatedWith(RoomAtDisplay room);

        public abstract void Associate(RoomAtDisplay room);

        public abstract void Deassociate(RoomAtDisplay room);
    }
}
