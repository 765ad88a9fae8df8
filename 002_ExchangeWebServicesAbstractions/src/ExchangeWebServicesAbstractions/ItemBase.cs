/*
 * Declares the appointment members of the wrapper layer. Every instance member throws
 * NotImplementedException unless a derived wrapper overrides it, so a subclass overrides only what
 * it supports and callers get a clear exception for the rest. The static Bind methods do no work
 * themselves: they hand the id and optional property set to the given ExchangeBaseService, which
 * returns the wrapper. AppointmentOccurrenceWrapper calls BindToRecurringMaster and overrides the
 * Update overload that takes SendInvitationsOrCancellationsMode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Abstract with a protected constructor, so instances exist only as derived wrappers.
    /// </summary>
    public abstract class AppointmentBase : ItemBase
    {
        protected AppointmentBase()
        {
        }
        /// <summary>
        /// Read-only members like this one have no setter at all, so a wrapper can expose the value
        /// but callers can never assign it through AppointmentBase.
        /// </summary>
        public virtual Int32 AdjacentMeetingCount
        {
            get { throw new NotImplementedException(); }
        }
        
        /// <summary>
        /// Returns the library's collection type rather than the native one, so each adjacent
        /// meeting comes back as an AppointmentBase.
        /// </summary>
        public virtual ItemCollectionBase<AppointmentBase> AdjacentMeetings
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Settable members throw in both accessors by default. A wrapper that overrides only the
        /// getter still raises NotImplementedException on assignment, so the setter must be
        /// overridden too.
        /// </summary>
        public virtual Boolean AllowNewTimeProposal
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        
        public virtual DateTime AppointmentReplyTime
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Int32 AppointmentSequenceNumber
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Int32 AppointmentState
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// AbstractExchangeServiceWrapper reads the type from the native appointment, not from this
        /// member, when it chooses between AppointmentWrapper and AppointmentOccurrenceWrapper.
        /// </summary>
        public virtual AppointmentType AppointmentType
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Int32 ConferenceType
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual Int32 ConflictingMeetingCount
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Like AdjacentMeetings, conflicting meetings come back wrapped as AppointmentBase.
        /// </summary>
        public virtual ItemCollectionBase<AppointmentBase> ConflictingMeetings
        {
            get { throw new NotImplementedException(); }
        }
        public virtual DeletedOccurrenceInfoCollection DeletedOccurrences
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Duration has no setter, so through this type the length changes only by way of the Start
        /// and End setters.
        /// </summary>
        public virtual TimeSpan Duration
        {
            get { throw new NotImplementedException(); }
        }
        public virtual DateTime End
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual TimeZoneInfo EndTimeZone
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual OccurrenceInfo FirstOccurrence
        {
            get { throw new NotImplementedException(); }
        }
        public virtual DateTime? ICalDateTimeStamp
        {
            get { throw new NotImplementedException(); }
        }
        public virtual DateTime? ICalRecurrenceId
        {
            get { throw new NotImplementedException(); }
        }
        public virtual String ICalUid
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual EnhancedLocation EnhancedLocation
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual String JoinOnlineMeetingUrl
        {
            get { throw new NotImplementedException(); }
        }
        public virtual OnlineMeetingSettings OnlineMeetingSettings
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Boolean IsAllDayEvent
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual Boolean IsCancelled
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Boolean IsMeeting
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Boolean IsOnlineMeeting
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual Boolean IsRecurring
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Boolean IsResponseRequested
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual OccurrenceInfo LastOccurrence
        {
            get { throw new NotImplementedException(); }
        }
        public virtual LegacyFreeBusyStatus LegacyFreeBusyStatus
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual String Location
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual Boolean MeetingRequestWasSent
        {
            get { throw new NotImplementedException(); }
        }
        public virtual String MeetingWorkspaceUrl
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Modified and deleted occurrences are returned as native EWS collections, unlike the
        /// meeting lists, which are wrapped.
        /// </summary>
        public virtual OccurrenceInfoCollection ModifiedOccurrences
        {
            get { throw new NotImplementedException(); }
        }
        public virtual MeetingResponseType MyResponseType
        {
            get { throw new NotImplementedException(); }
        }
        public virtual String NetShowUrl
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        /// <summary>
        /// The attendee collections are get-only, so through this type attendees change only inside
        /// the returned collections. AppointmentOccurrenceWrapper checks RequiredAttendees,
        /// OptionalAttendees and Resources for such changes before it saves.
        /// </summary>
        public virtual AttendeeCollection OptionalAttendees
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EmailAddress Organizer
        {
            get { throw new NotImplementedException(); }
        }
        public virtual DateTime OriginalStart
        {
            get { throw new NotImplementedException(); }
        }
        public virtual Recurrence Recurrence
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual AttendeeCollection RequiredAttendees
        {
            get { throw new NotImplementedException(); }
        }
        public virtual AttendeeCollection Resources
        {
            get { throw new NotImplementedException(); }
        }
        public virtual DateTime Start
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual TimeZoneInfo StartTimeZone
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public virtual String TimeZone
        {
            get { throw new NotImplementedException(); }
        }
        public virtual String When
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Accept, AcceptTentatively and Decline are separate virtual members, and a wrapper must
        /// override each response action it supports.
        /// </summary>
        public virtual CalendarActionResults Accept(Boolean sendResponse)
        {
            throw new NotImplementedException();
        }
        public virtual CalendarActionResults AcceptTentatively(Boolean sendResponse)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// These static binders skip the virtual defaults. They always call the matching
        /// ExchangeBaseService method, and that service's implementation decides which wrapper
        /// comes back.
        /// </summary>
        public static AppointmentBase Bind(ExchangeBaseService service, ItemId id)
        {
            return service.BindAppointment(id);
        }
        /// <summary>
        /// The overloads that take a PropertySet pass it on unchanged, so the caller controls what
        /// the server loads.
        /// </summary>
        public static AppointmentBase Bind(ExchangeBaseService service, ItemId id, PropertySet propertySet)
        {
            return service.BindAppointment(id, propertySet);
        }
        /// <summary>
        /// The occurrence index is passed through as given, and no range check is made here.
        /// </summary>
        public static AppointmentBase BindToOccurrence(ExchangeBaseService service, ItemId recurringMasterId, Int32 occurenceIndex)
        {
            return service.BindAppointmentToOccurrence(recurringMasterId, occurenceIndex);
        }
        public static AppointmentBase BindToOccurrence(ExchangeBaseService service, ItemId recurringMasterId, Int32 occurenceIndex, PropertySet propertySet)
        {
            return service.BindAppointmentToOccurrence(recurringMasterId, occurenceIndex, propertySet);
        }
        /// <summary>
        /// Takes the id of an occurrence and returns its series master.
        /// AppointmentOccurrenceWrapper uses the PropertySet overload below to load only the
        /// exceptional-attendees flag.
        /// </summary>
        public static AppointmentBase BindToRecurringMaster(ExchangeBaseService service, ItemId occurrenceId)
        {
            return service.BindAppointmentToRecurringMaster(occurrenceId);
        }
        public static AppointmentBase BindToRecurringMaster(ExchangeBaseService service, ItemId occurrenceId, PropertySet propertySet)
        {
            return service.BindAppointmentToRecurringMaster(occurrenceId, propertySet);
        }
        /// <summary>
        /// One overload cancels without text and one with cancellation text; overriding one leaves
        /// the other throwing.
        /// </summary>
        public virtual CalendarActionResults CancelMeeting()
        {
            throw new NotImplementedException();
        }
        public virtual CalendarActionResults CancelMeeting(String cancellationMessageText)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// These factories return native EWS message types, except CreateDeclineMessage, which
        /// returns the library's DeclineMeetingInvitationMessageBase.
        /// </summary>
        public virtual AcceptMeetingInvitationMessage CreateAcceptMessage(Boolean tentative)
        {
            throw new NotImplementedException();
        }
        public virtual CancelMeetingMessage CreateCancelMeetingMessage()
        {
            throw new NotImplementedException();
        }
        public virtual DeclineMeetingInvitationMessageBase CreateDeclineMessage()
        {
            throw new NotImplementedException();
        }
        public virtual ResponseMessage CreateForward()
        {
            throw new NotImplementedException();
        }
        public virtual ResponseMessage CreateReply(Boolean replyAll)
        {
            throw new NotImplementedException();
        }
        public virtual CalendarActionResults Decline(Boolean sendResponse)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Deleting an appointment takes a SendCancellationsMode as well as the DeleteMode.
        /// </summary>
        public virtual void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            throw new NotImplementedException();
        }
        public virtual void Forward(MessageBody bodyPrefix, IEnumerable<EmailAddress> toRecipients)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The params overload lets callers list recipients inline; overriding one Forward overload
        /// does not change the other.
        /// </summary>
        public virtual void Forward(MessageBody bodyPrefix, params EmailAddress[] toRecipients)
        {
            throw new NotImplementedException();
        }
        public virtual void Reply(MessageBody bodyPrefix, Boolean replyAll)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The Save overloads cover the default folder, an explicit FolderId and a
        /// WellKnownFolderName.
        /// </summary>
        public virtual void Save(SendInvitationsMode sendInvitationsMode)
        {
            throw new NotImplementedException();
        }        
        public virtual void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode)
        {
            throw new NotImplementedException();
        }
        public virtual void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// AppointmentOccurrenceWrapper overrides this overload to flag the recurring master before
        /// it calls its base class.
        /// </summary>
        public virtual void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            throw new NotImplementedException();
        }
    }
}
