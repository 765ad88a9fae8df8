// Stand-in for the enumerations of the EWS Managed API (Microsoft.Exchange.WebServices.Data), values the project uses.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    // Names equal the EWS response codes (parsed from SOAP); 104, 235, 304, 371 and 372 keep the public numbers that callers cast; fork-only names follow 474.
    public enum ServiceError
    {
        NoError = 0, ErrorAccessDenied = 1, ErrorADOperation = 2, ErrorADUnavailable = 3, ErrorCalendarOccurrenceIndexIsOutOfRecurrenceRange = 4,
        ErrorConnectionFailed = 5, ErrorCreateItemAccessDenied = 6, ErrorExceededConnectionCount = 7, ErrorFolderNotFound = 8, ErrorImpersonateUserDenied = 9,
        ErrorImpersonationDenied = 10, ErrorInsufficientResources = 11, ErrorInternalServerTransientError = 12, ErrorInvalidIdMalformed = 13,
        ErrorInvalidSyncStateData = 14, ErrorItemNotFound = 15, ErrorMailRecipientNotFound = 16, ErrorMailboxStoreUnavailable = 17,
        ErrorMessageTrackingTransientError = 18, ErrorMissingEmailAddress = 19, ErrorNotEnoughMemory = 20, ErrorSchemaValidation = 21,
        ErrorServerBusy = 22, ErrorTimeZone = 23, ErrorTimeoutExpired = 24, ErrorTokenSerializationDenied = 25, ErrorNameResolutionNoResults = 26,
        ErrorExpiredSubscription = 104, ErrorInvalidSubscription = 235, ErrorNonExistentMailbox = 304, ErrorSubscriptionNotFound = 371, ErrorSubscriptionUnsubscribed = 372,
        ErrorCannotDelete = 475, ErrorServerBusyForFindItems = 476, ErrorServerBusyForPushNotifications = 477, ErrorDeleteItemAccessDenied = 478, ErrorNoSpeakerFoundForIdentity = 479
    }

    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1 }
    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum AppointmentType { Single, Occurrence, Exception, RecurringMaster }
    [Flags] public enum EffectiveRights { None = 0, CreateAssociated = 1, CreateContents = 2, CreateHierarchy = 4, Delete = 8, Modify = 16, Read = 32, ViewPrivateItems = 64 }
    public enum PermissionScope { None, Owned, All }
    public enum FolderPermissionReadAccess { None, TimeOnly, TimeAndSubjectAndLocation, FullDetails }
    public enum FolderPermissionLevel { None, Owner, PublishingEditor, Editor, PublishingAuthor, Author, NoneditingAuthor, Reviewer, Contributor, FreeBusyTimeOnly, FreeBusyTimeAndSubjectAndLocation, Custom }
    [Flags] public enum UserConfigurationProperties { Id = 1, Dictionary = 2, XmlData = 4, BinaryData = 8, All = Id | Dictionary | XmlData | BinaryData }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum ChangeType { Create, Update, Delete, ReadFlagChange }
    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }
    public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }
    public enum DateTimePrecision { Default, Seconds, Milliseconds, Minutes }
    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }
    public enum EventType { Status, NewMail, Deleted, Modified, Moved, Copied, Created, FreeBusyChanged }
    public enum FreeBusyViewType { None, MergedOnly, FreeBusy, FreeBusyMerged, Detailed, DetailedMerged }
    public enum IdFormat { EwsLegacyId, EwsId, EntryId, HexEntryId, StoreId, OwaId }
    public enum Importance { Low, Normal, High }
    public enum IconIndex { Default, AppointmentItem, AppointmentRecur, AppointmentMeet }
    public enum ItemTraversal { Shallow, SoftDeleted, Associated }
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }
    public enum LocationSource { None, LocationServices, PhonebookServices, Device, Contact, Resource }
    public enum LogicalOperator { And, Or }
    public enum MailboxType { Unknown, OneOff, Mailbox, PublicFolder, PublicGroup, ContactGroup, Contact, GroupMailbox }
    public enum MapiPropertyType { Binary, Boolean, Integer, Long, String, SystemTime }
    public enum ResolveNameSearchLocation { DirectoryOnly, DirectoryThenContacts, ContactsOnly, ContactsThenDirectory }
    public enum SendCancellationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendInvitationsOrCancellationsMode { SendToNone, SendOnlyToAll, SendOnlyToChanged, SendToAllAndSaveCopy, SendToChangedAndSaveCopy }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum ServiceResult { Success, Warning, Error }
    public enum SyncFolderItemsScope { NormalItems, NormalAndAssociatedItems }
    [Flags] public enum TraceFlags : long { None = 0, EwsRequest = 1, EwsResponse = 2, EwsResponseHttpHeaders = 4, AutodiscoverRequest = 8, AutodiscoverResponse = 16, AutodiscoverResponseHttpHeaders = 32, AutodiscoverConfiguration = 64, DebugMessage = 128, EwsRequestHttpHeaders = 256, AutodiscoverRequestHttpHeaders = 512, All = long.MaxValue }
    public enum WellKnownFolderName { Calendar, Contacts, DeletedItems, Drafts, Inbox, Journal, Notes, Outbox, SentItems, Tasks, MsgFolderRoot, Root }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public enum AutodiscoverErrorCode { NoError, RedirectAddress, RedirectUrl, InvalidUser, InvalidRequest, InvalidSetting, SettingIsNotAvailable, ServerBusy, InvalidDomain, NotFederated, InternalServerError }
    /// <summary>
    /// Only the settings that are answered here are listed, so the numbers of the names after
    /// UserDN do not match the EWS Managed API, which has UserDeploymentId and many other settings
    /// between them.
    /// </summary>
    public enum UserSettingName { UserDisplayName, UserDN, InternalEwsUrl, ExternalEwsUrl, CasVersion, EwsSupportedSchemas, CasEmailAddress }
}
