/*
 * Adapts an EWS Appointment to the AppointmentBase abstraction, forwarding most members straight
 * to the wrapped Appointment. Results that are themselves items go back through the
 * AbstractExchangeServiceWrapper, so callers keep receiving wrapped objects; these are copies,
 * moved items, the decline message and the adjacent and conflicting meeting collections. The
 * Start, End, StartTimeZone and EndTimeZone setters first run the zone through
 * ValidateDstTimeZoneAdjustmentRuleForDate. That method uses GetAdjustmentRuleForTime to find the
 * DST rule covering the date, and when none covers it, substitutes a copy of the zone without
 * daylight saving. Both wrapped references are readonly and fixed at construction.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Appointment.
    /// </summary>
    /// <inheritdoc />
    public class AppointmentWrapper : AppointmentBase, IServiceObjectWrapper
    {
        /// <summary>
        /// Appointment.
        /// </summary>
        private readonly Appointment _appointment;

        /// <summary>
        /// Abstract exchange service wrapper.
        /// </summary>
        private readonly AbstractExchangeServiceWrapper _service;

        /// <summary>
        /// Gets service object.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _appointment;

        /// <summary>
        /// Appointment wrapper.
        /// </summary>
        /// <param name="appointment">
        /// Appointment.
        /// </param>
        /// <param name="service">
        /// Abstract exchange service wrapper.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Appointment is null OR Service is null.
        /// </exception>
        public AppointmentWrapper(Appointment appointment, AbstractExchangeServiceWrapper service)
        {
            // Both references are required: every member dereferences _appointment, and the
            // wrapping members call into _service, so rejecting null here keeps the failure at
            // construction instead of inside some later property.
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            // Because the fields are readonly, the wrapper stays bound to this one appointment,
            // and edits made through it land on the same Appointment instance the caller passed
            // in.
            _appointment = appointment;
            _service = service;
        }

        public override int AdjacentMeetingCount => _appointment.AdjacentMeetingCount;

        /// <summary>
        /// Each read builds a new ItemCollectionWrapper over the appointment's AdjacentMeetings
        /// with the shared service, so two reads return two distinct wrapper objects.
        /// </summary>
        public override ItemCollectionBase<AppointmentBase> AdjacentMeetings =>
            new ItemCollectionWrapper<AppointmentBase, Appointment>(_appointment.AdjacentMeetings,
                _service);

        public override bool AllowNewTimeProposal
        {
            get => _appointment.AllowNewTimeProposal;
            set => _appointment.AllowNewTimeProposal = value;
        }

        public override DateTime AppointmentReplyTime => _appointment.AppointmentReplyTime;

        public override int AppointmentSequenceNumber => _appointment.AppointmentSequenceNumber;

        public override int AppointmentState => _appointment.AppointmentState;

        public override AppointmentType AppointmentType => _appointment.AppointmentType;

        public override int ConferenceType
        {
            get => _appointment.ConferenceType;
            set => _appointment.ConferenceType = value;
        }

        public override int ConflictingMeetingCount => _appointment.ConflictingMeetingCount;

        /// <summary>
        /// As with AdjacentMeetings, every read builds a fresh wrapper, here over
        /// ConflictingMeetings.
        /// </summary>
        public override ItemCollectionBase<AppointmentBase> ConflictingMeetings =>
            new ItemCollectionWrapper<AppointmentBase, Appointment>(_appointment.ConflictingMeetings, _service);

        public override DeletedOccurrenceInfoCollection DeletedOccurrences => _appointment.DeletedOccurrences;

        public override TimeSpan Duration => _appointment.Duration;

        /// <summary>
        /// The getter passes through; only the setter adds the time-zone check.
        /// </summary>
        public override DateTime End
        {
            get => _appointment.End;
            set
            {
                // The zone check runs when the appointment has no Id yet or the incoming value is
                // not UTC. A Local or Unspecified value always enters, while a UTC value enters
                // only when Id is null.
                if (Id == null || value.Kind != DateTimeKind.Utc)
                {
                    // TryGetProperty is used instead of reading EndTimeZone, so a zone absent from
                    // the loaded properties, or a null zone, simply skips the check.
                    if (_appointment.TryGetProperty(AppointmentSchema.EndTimeZone, out TimeZoneInfo timeZone) && timeZone != null)
                    {
                        // The stored zone is checked against the new end value. The flag comes
                        // back true only when no adjustment rule covers that date and a DST-free
                        // copy was built.
                        timeZone = ValidateDstTimeZoneAdjustmentRuleForDate(timeZone, value, out var hasTimeZoneBeenInvalidAndAdjusted);
                        if (hasTimeZoneBeenInvalidAndAdjusted)
                        {
                            // The copy is written before End is assigned below, so the appointment
                            // already carries the adjusted zone when the end time is stored. When
                            // the flag is false, the existing zone is left untouched.
                            _appointment.EndTimeZone = timeZone;
                        }
                    }
                }

                // The end value itself is always stored as given, whether or not the check ran or
                // changed the zone.
                _appointment.End = value;
            }
        }

        /// <summary>
        /// Reading passes through; writing may store a DST-free copy of the given zone instead of
        /// the zone itself.
        /// </summary>
        public override TimeZoneInfo EndTimeZone
        {
            get => _appointment.EndTimeZone;
            set
            {
                // Defaults to the caller's zone, which is persisted as given when no End is
                // available to check against.
                var endTimeZoneToPersist = value;
                // Only an End already present on the appointment is used. If EndTimeZone is set
                // before End, the zone is stored unchecked here, and the End setter can check it
                // later.
                if (_appointment.TryGetProperty(AppointmentSchema.End, out DateTime endDate))
                {
                    // The out flag is not consulted here; whichever zone comes back, original or
                    // DST-free copy, is persisted. A null value passes through the validator
                    // unchanged.
                    endTimeZoneToPersist = ValidateDstTimeZoneAdjustmentRuleForDate(endTimeZoneToPersist, endDate, out var timeZoneHasBeenAdjusted);
                }

                _appointment.EndTimeZone = endTimeZoneToPersist;
            }
        }

        public override EnhancedLocation EnhancedLocation
        {
            get => _appointment.EnhancedLocation;
            set => _appointment.EnhancedLocation = value;
        }

        public override OccurrenceInfo FirstOccurrence => _appointment.FirstOccurrence;

        public override DateTime? ICalDateTimeStamp => _appointment.ICalDateTimeStamp;

        public override DateTime? ICalRecurrenceId => _appointment.ICalRecurrenceId;

        public override string ICalUid
        {
            get => _appointment.ICalUid;
            set => _appointment.ICalUid = value;
        }

        public override bool IsAllDayEvent
        {
            get => _appointment.IsAllDayEvent;
            set => _appointment.IsAllDayEvent = value;
        }

        public override bool IsCancelled => _appointment.IsCancelled;

        public override bool IsMeeting => _appointment.IsMeeting;

        public override bool IsOnlineMeeting
        {
            get => _appointment.IsOnlineMeeting;
            set => _appointment.IsOnlineMeeting = value;
        }

        public override bool IsRecurring => _appointment.IsRecurring;

        public override bool IsResponseRequested
        {
            get => _appointment.IsResponseRequested;
            set => _appointment.IsResponseRequested = value;
        }

        public override string JoinOnlineMeetingUrl => _appointment.JoinOnlineMeetingUrl;

        public override OccurrenceInfo LastOccurrence => _appointment.LastOccurrence;

        public override LegacyFreeBusyStatus LegacyFreeBusyStatus
        {
            get => _appointment.LegacyFreeBusyStatus;
            set => _appointment.LegacyFreeBusyStatus = value;
        }

        public override string Location
        {
            get => _appointment.Location;
            set => _appointment.Location = value;
        }

        public override bool MeetingRequestWasSent => _appointment.MeetingRequestWasSent;

        public override string MeetingWorkspaceUrl
        {
            get => _appointment.MeetingWorkspaceUrl;
            set => _appointment.MeetingWorkspaceUrl = value;
        }

        public override OccurrenceInfoCollection ModifiedOccurrences => _appointment.ModifiedOccurrences;

        public override MeetingResponseType MyResponseType => _appointment.MyResponseType;

        public override string NetShowUrl
        {
            get => _appointment.NetShowUrl;
            set => _appointment.NetShowUrl = value;
        }

        public override OnlineMeetingSettings OnlineMeetingSettings => _appointment.OnlineMeetingSettings;

        public override AttendeeCollection OptionalAttendees => _appointment.OptionalAttendees;

        public override EmailAddress Organizer => _appointment.Organizer;

        public override DateTime OriginalStart => _appointment.OriginalStart;

        public override Recurrence Recurrence
        {
            get => _appointment.Recurrence;
            set => _appointment.Recurrence = value;
        }

        public override AttendeeCollection RequiredAttendees => _appointment.RequiredAttendees;

        public override AttendeeCollection Resources => _appointment.Resources;

        /// <summary>
        /// The getter passes through; the setter mirrors End, using StartTimeZone in place of
        /// EndTimeZone.
        /// </summary>
        public override DateTime Start
        {
            get => _appointment.Start;
            set
            {
                // Same rule as End: the check runs for an appointment without an Id or for any
                // value whose Kind is not UTC.
                if (Id == null || value.Kind != DateTimeKind.Utc)
                {
                    // A missing or null StartTimeZone skips the check and leaves only the plain
                    // assignment below.
                    if (_appointment.TryGetProperty(AppointmentSchema.StartTimeZone, out TimeZoneInfo timeZone) && timeZone != null)
                    {
                        timeZone = ValidateDstTimeZoneAdjustmentRuleForDate(timeZone, value, out var hasTimeZoneBeenInvalidAndAdjusted);
                        if (hasTimeZoneBeenInvalidAndAdjusted)
                        {
                            // Stored before Start is assigned, so the start time is written
                            // against the adjusted zone.
                            _appointment.StartTimeZone = timeZone;
                        }
                    }
                }

                // The start value is always stored as given, after any zone substitution.
                _appointment.Start = value;
            }
        }

        public override TimeZoneInfo StartTimeZone
        {
            get => _appointment.StartTimeZone;
            set
            {
                var startTimeZoneToPersist = value;
                // Only a Start already on the appointment is checked against; otherwise the zone
                // is stored unchecked, and the Start setter may check it later.
                if (_appointment.TryGetProperty(AppointmentSchema.Start, out DateTime startDate))
                {
                    // As in EndTimeZone, the out flag is ignored and the returned zone is
                    // persisted either way.
                    startTimeZoneToPersist = ValidateDstTimeZoneAdjustmentRuleForDate(startTimeZoneToPersist, startDate, out var timeZoneHasBeenAdjusted);
                }

                _appointment.StartTimeZone = startTimeZoneToPersist;
            }
        }

        public override string TimeZone => _appointment.TimeZone;

        public override string When => _appointment.When;

        public override CalendarActionResults Accept(bool sendResponse) =>
            _appointment.Accept(sendResponse);

        public override CalendarActionResults AcceptTentatively(bool sendResponse) =>
            _appointment.AcceptTentatively(sendResponse);

        public override CalendarActionResults CancelMeeting() =>
            _appointment.CancelMeeting();

        public override CalendarActionResults CancelMeeting(string cancellationMessageText) =>
            _appointment.CancelMeeting(cancellationMessageText);

        public override AcceptMeetingInvitationMessage CreateAcceptMessage(bool tentative) =>
            _appointment.CreateAcceptMessage(tentative);

        public override CancelMeetingMessage CreateCancelMeetingMessage() =>
            _appointment.CreateCancelMeetingMessage();

        /// <summary>
        /// The raw decline message is handed to the service's wrapper factory with MeetingResponse
        /// as the type argument, and the result is cast. If the factory returns anything other than
        /// a DeclineMeetingInvitationMessageBase, the cast throws InvalidCastException.
        /// </summary>
        public override DeclineMeetingInvitationMessageBase CreateDeclineMessage() =>
            (DeclineMeetingInvitationMessageBase)_service.CreateWrapperFor<MeetingResponse>(_appointment.CreateDeclineMessage());

        public override ResponseMessage CreateForward() =>
            _appointment.CreateForward();

        public override ResponseMessage CreateReply(bool replyAll) =>
            _appointment.CreateReply(replyAll);

        public override CalendarActionResults Decline(bool sendResponse) =>
            _appointment.Decline(sendResponse);

        /// <summary>
        /// Forwards both modes unchanged; the single-mode Delete overloads further down reach the
        /// appointment's other Delete overloads.
        /// </summary>
        public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode) =>
            _appointment.Delete(deleteMode, sendCancellationsMode);

        public override void Forward(MessageBody bodyPrefix, IEnumerable<EmailAddress> toRecipients) =>
            _appointment.Forward(bodyPrefix, toRecipients);

        public override void Forward(MessageBody bodyPrefix, params EmailAddress[] toRecipients) =>
            _appointment.Forward(bodyPrefix, toRecipients);

        public override void Reply(MessageBody bodyPrefix, bool replyAll) =>
            _appointment.Reply(bodyPrefix, replyAll);

        /// <summary>
        /// These appointment-specific Save overloads carry a SendInvitationsMode; the parameterless
        /// and folder-only Save overloads below forward to the appointment's other Save overloads.
        /// </summary>
        public override void Save(SendInvitationsMode sendInvitationsMode) =>
            _appointment.Save(sendInvitationsMode);

        public override void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) =>
            _appointment.Save(destinationFolderId, sendInvitationsMode);

        public override void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode) =>
            _appointment.Save(destinationFolderName, sendInvitationsMode);

        /// <summary>
        /// Passes both the conflict mode and the invitation mode through unchanged, unlike the
        /// single-argument Update below, which routes to the read-receipt overload.
        /// </summary>
        public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode) =>
            _appointment.Update(conflictResolutionMode, sendInvitationsOrCancellationsMode);

        public override ResponseActions AllowedResponseActions => _appointment.AllowedResponseActions;

        public override ArchiveTag ArchiveTag
        {
            get => _appointment.ArchiveTag;
            set => _appointment.ArchiveTag = value;
        }

        public override EntityExtractionResult EntityExtractionResult => _appointment.EntityExtractionResult;

        public override Flag Flag
        {
            get => _appointment.Flag;
            set => _appointment.Flag = value;
        }

        public override IconIndex IconIndex => _appointment.IconIndex;

        public override byte[] InstanceKey => _appointment.InstanceKey;

        public override NormalizedBody NormalizedBody => _appointment.NormalizedBody;

        public override PolicyTag PolicyTag
        {
            get => _appointment.PolicyTag;
            set => _appointment.PolicyTag = value;
        }

        public override string Preview => _appointment.Preview;

        public override DateTime? RetentionDate => _appointment.RetentionDate;

        public override byte[] StoreEntryId => _appointment.StoreEntryId;

        public override TextBody TextBody => _appointment.TextBody;

        public override AttachmentCollection Attachments => _appointment.Attachments;

        public override MessageBody Body
        {
            get => _appointment.Body;
            set => _appointment.Body = value;
        }

        public override StringList Categories
        {
            get => _appointment.Categories;
            set => _appointment.Categories = value;
        }

        public override ConversationId ConversationId => _appointment.ConversationId;

        public override string Culture
        {
            get => _appointment.Culture;
            set => _appointment.Culture = value;
        }

        public override DateTime DateTimeCreated => _appointment.DateTimeCreated;

        public override DateTime DateTimeReceived => _appointment.DateTimeReceived;

        public override DateTime DateTimeSent => _appointment.DateTimeSent;

        public override string DisplayCc => _appointment.DisplayCc;

        public override string DisplayTo => _appointment.DisplayTo;

        public override EffectiveRights EffectiveRights => _appointment.EffectiveRights;

        public override ExtendedPropertyCollection ExtendedProperties => _appointment.ExtendedProperties;

        public override bool HasAttachments => _appointment.HasAttachments;

        public override ItemId Id => _appointment.Id;

        public override Importance Importance
        {
            get => _appointment.Importance;
            set => _appointment.Importance = value;
        }

        public override string InReplyTo
        {
            get => _appointment.InReplyTo;
            set => _appointment.InReplyTo = value;
        }

        public override InternetMessageHeaderCollection InternetMessageHeaders => _appointment.InternetMessageHeaders;

        public override bool IsAssociated => _appointment.IsAssociated;

        public override bool IsAttachment => _appointment.IsAttachment;

        public override bool IsDraft => _appointment.IsDraft;

        public override bool IsFromMe => _appointment.IsFromMe;

        public override bool IsReminderSet
        {
            get => _appointment.IsReminderSet;
            set => _appointment.IsReminderSet = value;
        }

        public override bool IsResend => _appointment.IsResend;

        public override bool IsSubmitted => _appointment.IsSubmitted;

        public override bool IsUnmodified => _appointment.IsUnmodified;

        public override string ItemClass
        {
            get => _appointment.ItemClass;
            set => _appointment.ItemClass = value;
        }

        public override string LastModifiedName => _appointment.LastModifiedName;

        public override DateTime LastModifiedTime => _appointment.LastModifiedTime;

        public override MimeContent MimeContent
        {
            get => _appointment.MimeContent;
            set => _appointment.MimeContent = value;
        }

        public override MimeContentUTF8 MimeContentUTF8
        {
            get => _appointment.MimeContentUTF8;
            set => _appointment.MimeContentUTF8 = value;
        }

        public override FolderId ParentFolderId => _appointment.ParentFolderId;

        public override DateTime ReminderDueBy
        {
            get => _appointment.ReminderDueBy;
            set => _appointment.ReminderDueBy = value;
        }

        public override int ReminderMinutesBeforeStart
        {
            get => _appointment.ReminderMinutesBeforeStart;
            set => _appointment.ReminderMinutesBeforeStart = value;
        }

        public override Sensitivity Sensitivity
        {
            get => _appointment.Sensitivity;
            set => _appointment.Sensitivity = value;
        }

        public override int Size => _appointment.Size;

        public override string Subject
        {
            get => _appointment.Subject;
            set => _appointment.Subject = value;
        }

        public override UniqueBody UniqueBody => _appointment.UniqueBody;

        public override string WebClientEditFormQueryString => _appointment.WebClientEditFormQueryString;

        public override string WebClientReadFormQueryString => _appointment.WebClientReadFormQueryString;

        /// <summary>
        /// The copy comes back as a plain Item and is rewrapped by the service, so the caller
        /// receives an ItemBase while this wrapper still refers to the source appointment.
        /// </summary>
        public override ItemBase Copy(FolderId destinationFolderId)
        {
            Item copy = _appointment.Copy(destinationFolderId);
            // The service decides which wrapper type the copy gets, based on the Item it is given.
            return _service.CreateWrapperFor(copy);
        }

        public override ItemBase Copy(WellKnownFolderName destinationFolderName)
        {
            Item copy = _appointment.Copy(destinationFolderName);
            return _service.CreateWrapperFor(copy);
        }

        public override void Delete(DeleteMode deleteMode) =>
            _appointment.Delete(deleteMode);

        public override void Delete(DeleteMode deleteMode, bool suppressReadReceipts) =>
            _appointment.Delete(deleteMode, suppressReadReceipts);

        /// <summary>
        /// The moved item is wrapped afresh; this wrapper keeps its reference to the Appointment
        /// object it was built with.
        /// </summary>
        public override ItemBase Move(FolderId destinationFolderId)
        {
            Item moved = _appointment.Move(destinationFolderId);
            return _service.CreateWrapperFor(moved);
        }

        public override ItemBase Move(WellKnownFolderName destinationFolderName)
        {
            Item moved = _appointment.Move(destinationFolderName);
            return _service.CreateWrapperFor(moved);
        }

        public override bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition) =>
            _appointment.RemoveExtendedProperty(extendedPropertyDefinition);

        public override void Save() =>
            _appointment.Save();

        public override void Save(FolderId parentFolderId) =>
            _appointment.Save(parentFolderId);

        public override void Save(WellKnownFolderName parentFolderName) =>
            _appointment.Save(parentFolderName);

        public override void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) =>
            _appointment.SetExtendedProperty(extendedPropertyDefinition, value);

        /// <summary>
        /// The literal false binds to the (ConflictResolutionMode, bool) overload below, so this
        /// forwards to the appointment with suppressReadReceipts set to false.
        /// </summary>
        public override void Update(ConflictResolutionMode conflictResolutionMode) =>
            Update(conflictResolutionMode, false);

        public override void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) =>
            _appointment.Update(conflictResolutionMode, suppressReadReceipts);

        public override bool IsDirty => _appointment.IsDirty;

        public override bool IsNew => _appointment.IsNew;

        public override ServiceObjectSchema Schema => _appointment.Schema;

        /// <summary>
        /// Returns the service wrapper given to the constructor, not the service object held by the
        /// appointment, so code that reaches the service through this item stays inside the wrapped
        /// abstraction.
        /// </summary>
        public override ExchangeBaseService Service => _service;

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <param name="propertyDefinition">
        /// The property Definition.
        /// </param>
        /// <returns>
        /// Value.
        /// </returns>
        public override object this[PropertyDefinitionBase propertyDefinition] => _appointment[propertyDefinition];

        /// <summary>
        /// Получить загруженные определения свойств.
        /// </summary>
        /// <returns>
        /// Загруженные определения свойств.
        /// </returns>
        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions() =>
            _appointment.GetLoadedPropertyDefinitions();

        /// <summary>
        /// Load.
        /// </summary>
        public override void Load() =>
            _appointment.Load();

        /// <summary>
        /// Загружает набор свойств.
        /// </summary>
        /// <param name="propertySet">
        /// Свойство set.
        /// </param>
        public override void Load(PropertySet propertySet) =>
            _appointment.Load(propertySet);

        /// <summary>
        /// Tries to get a property value.
        /// </summary>
        /// <param name="propertyDefinition">
        /// The property Definition.
        /// </param>
        /// <param name="propertyValue">
        /// The property Value.
        /// </param>
        /// <returns>
        /// Логическое значение, указывающее, был ли успешным процесс попытки получить свойство.
        /// </returns>
        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue) =>
            _appointment.TryGetProperty(propertyDefinition, out propertyValue);

        /// <summary>
        /// The try get property.
        /// </summary>
        /// <param name="propertyDefinition">
        /// The property definition.
        /// </param>
        /// <param name="propertyValue">
        /// The property value.
        /// </param>
        /// <typeparam name="T">
        /// Type.
        /// </typeparam>
        /// <returns>
        /// True/false.
        /// </returns>
        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue) =>
            _appointment.TryGetProperty(propertyDefinition, out propertyValue);

        /// <summary>
        /// Returns the specified time zone if it has an adjustment rule for the date, or a copy without daylight saving time otherwise.
        /// </summary>
        /// <param name="timeZone">
        /// The time zone to check the adjustment rule for.
        /// </param>
        /// <param name="dateTime">
        /// The date time to look up the adjustment rule for.
        /// </param>
        /// <param name="wasTimeZoneAdjusted">
        /// Returns a value indicating whether the time zone was adjusted and a copy returned, or not.
        /// </param>
        /// <returns>
        /// The specified time zone, unless no adjustment rule covers the date, in which case an adjusted copy is returned.
        /// </returns>
        private static TimeZoneInfo ValidateDstTimeZoneAdjustmentRuleForDate(TimeZoneInfo timeZone, DateTime dateTime, out bool wasTimeZoneAdjusted)
        {
            // Starts from the given zone with the flag cleared, so every path that skips the
            // adjustment returns the input reference unchanged and reports false.
            TimeZoneInfo timeZoneToReturn = timeZone;
            wasTimeZoneAdjusted = false;

            // The check applies only to a non-null zone that supports DST and whose Id is not "W.
            // Australia Standard Time". That zone, any zone without DST, and null are returned
            // exactly as given.
            if (timeZone != null && timeZone.Id != "W. Australia Standard Time" && timeZone.SupportsDaylightSavingTime)
            {
                // Find the adjustment rule that matches the date we want to set.
                TimeZoneInfo.AdjustmentRule matchedRule = GetAdjustmentRuleForTime(timeZone, dateTime);

                // No adjustment rule covers the date we want to set.
                if (matchedRule == null)
                {
                    // The copy keeps Id, BaseUtcOffset, DisplayName and StandardName but has no
                    // adjustment rules, so it never applies DST. For example, a zone with
                    // BaseUtcOffset +01:00 whose rules all start after the given date yields a
                    // zone fixed at +01:00 all year, without the one-hour summer shift.
                    timeZoneToReturn = TimeZoneInfo.CreateCustomTimeZone(timeZone.Id, timeZone.BaseUtcOffset, timeZone.DisplayName, timeZone.StandardName);
                    // Signals that a new zone object was built; the Start and End setters rely on
                    // this flag to decide whether to store it.
                    wasTimeZoneAdjusted = true;
                }
            }

            // Either the original reference or the new custom zone.
            return timeZoneToReturn;
        }

        /// <summary>
        /// Gets the adjustment rule for the specified date and time.
        /// </summary>
        /// <param name="timeZone">
        /// The time zone.
        /// </param>
        /// <param name="dateTime">
        /// The date time.
        /// </param>
        /// <returns>
        /// The <see cref="TimeZoneInfo.AdjustmentRule"/>.
        /// </returns>
        private static TimeZoneInfo.AdjustmentRule GetAdjustmentRuleForTime(TimeZoneInfo timeZone, DateTime dateTime)
        {
            // The comparison below works on the zone's local date, so a UTC value is first
            // converted into the zone; Local and Unspecified values are used as they are. For
            // example, 23:30 UTC in a zone at +02:00 becomes 01:30 the next day, and that next day
            // is the date checked.
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, timeZone);
            }

            TimeZoneInfo.AdjustmentRule[] rules = timeZone.GetAdjustmentRules();
            // Only the calendar date counts. Dropping the time of day lets a value late on a
            // rule's DateEnd still match that rule.
            DateTime date = dateTime.Date;

            for (int i = 0; i < rules.Length; i++)
            {
                // Both bounds are inclusive, and the first rule in array order that covers the
                // date is returned; later rules are not looked at.
                if ((rules[i].DateStart <= date) && (rules[i].DateEnd >= date))
                {
                    return rules[i];
                }
            }

            // Reached when no rule covers the date, including when the rule array is empty; the
            // caller then builds the DST-free copy.
            return null;
        }
    }
}
