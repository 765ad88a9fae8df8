/*
 * Defines the overridable service surface that the rest of these types call into; every property
 * and operation throws NotImplementedException unless a subclass overrides it. The public methods
 * cover service-level calls such as finding, syncing, resolving names and creating objects. The
 * protected internal Bind family is reached through static helpers like ItemBase.Bind and
 * FolderBase.Bind, which pass the service in and return whatever the override produces. Wrapper
 * objects hand back this type from their Service property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Implements IExchangeServiceBase through virtual members, so a test double or a wrapper can
    /// override just the members it needs. Calling any other member fails at runtime with
    /// NotImplementedException rather than at compile time.
    /// </summary>
    public abstract class ExchangeBaseService : IExchangeServiceBase
    {
        /// <summary>
        /// Protected, so only subclasses can be created.
        /// </summary>
        protected ExchangeBaseService()
        {
        }

        /// <summary>
        /// Settable connection and tracing options throw from both accessors. A subclass that
        /// supports one of them must override both the getter and the setter, because overriding
        /// only the getter leaves the setter throwing.
        /// </summary>
        public virtual string ConnectionGroupName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual CookieContainer CookieContainer { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual ExchangeCredentials Credentials { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>
        /// HttpHeaders, RequestedServerVersion, ServerInfo and TimeZone are read-only here, so
        /// there is no setter to override.
        /// </summary>
        public virtual IDictionary<string, string> HttpHeaders => throw new NotImplementedException();
        public virtual ImpersonatedUserId ImpersonatedUserId { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual bool KeepAlive { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual bool PreAuthenticate { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual ExchangeVersion RequestedServerVersion => throw new NotImplementedException();
        /// <summary>
        /// ServerInfo is the input that ExchangeServerInfoExtensions.GetExchangeServerVersion turns
        /// into a server version and an API version.
        /// </summary>
        public virtual ExchangeServerInfo ServerInfo => throw new NotImplementedException();
        public virtual int Timeout { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual TimeZoneInfo TimeZone => throw new NotImplementedException();
        public virtual bool TraceEnabled { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual TraceFlags TraceFlags { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual ITraceListener TraceListener { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual bool UseDefaultCredentials { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual string UserAgent { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual Uri Url { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual IWebProxy WebProxy { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        /// <summary>
        /// Operations return the abstract result types, such as ServiceResponseCollectionBase,
        /// FindItemsResultsBase and ChangeCollectionBase, rather than native EWS collections, so
        /// results can be replaced by wrappers or fakes.
        /// </summary>
        public virtual ServiceResponseCollectionBase<GetItemResponseBase> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet) => throw new NotImplementedException();
        public virtual AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat) => throw new NotImplementedException();
        public virtual ExpandGroupResults ExpandGroup(EmailAddress emailAddress) => throw new NotImplementedException();
        public virtual FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView) => throw new NotImplementedException();
        public virtual FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view) => throw new NotImplementedException();
        public virtual EmailAddressCollection GetRoomLists() => throw new NotImplementedException();
        /// <summary>
        /// GetRooms, both ResolveName overloads, GetPrimarySmtpAddress and BindFolder(FolderId)
        /// return Task; the other operations are synchronous.
        /// </summary>
        public virtual Task<Collection<EmailAddress>> GetRooms(EmailAddress emailAddress) => throw new NotImplementedException();
        public virtual Task<NameResolutionCollectionBase> ResolveName(string nameToResolve) => throw new NotImplementedException();
        public virtual Task<NameResolutionCollectionBase> ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails) => throw new NotImplementedException();
        /// <summary>
        /// Because of params, callers can list event types inline; with none listed, the override
        /// receives a zero-length array.
        /// </summary>
        public virtual StreamingSubscriptionBase SubscribeToStreamingNotifications(IEnumerable<FolderId> folderIds, params EventType[] eventTypes) => throw new NotImplementedException();
        /// <summary>
        /// Returns item changes as ChangeCollectionBase&lt;ItemChangeBase&gt;.
        /// ChangeCollectionWrapper is an implementation of that type, and its SyncState and
        /// MoreChangesAvailable come from the native result.
        /// </summary>
        public virtual ChangeCollectionBase<ItemChangeBase> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState) => throw new NotImplementedException();
        /// <summary>
        /// Factory methods return abstract object types, so the subclass decides which concrete
        /// wrapper is created.
        /// </summary>
        public virtual AppointmentBase CreateAppointment() => throw new NotImplementedException();
        public virtual StreamingSubscriptionConnectionBase CreateStreamingSubscriptionConnection(int lifetime) => throw new NotImplementedException();
        public virtual UserConfigurationBase CreateUserConfiguration() => throw new NotImplementedException();
        public virtual Task<string> GetPrimarySmtpAddress(string email) => throw new NotImplementedException();

        /// <summary>
        /// Bind overloads are protected internal. Code in this assembly, such as ItemBase.Bind and
        /// FolderBase.Bind, can reach them and subclasses override them, but outside callers go
        /// through the static helpers. Each pair differs only by a PropertySet, which selects the
        /// properties to load.
        /// </summary>
        protected internal virtual ItemBase Bind(ItemId id) => throw new NotImplementedException();
        protected internal virtual ItemBase Bind(ItemId id, PropertySet propertySet) => throw new NotImplementedException();
        protected internal virtual AppointmentBase BindAppointment(ItemId id) => throw new NotImplementedException();
        protected internal virtual AppointmentBase BindAppointment(ItemId id, PropertySet propertySet) => throw new NotImplementedException();
        /// <summary>
        /// Occurrence binding comes in two directions: one resolves an occurrence of a recurring
        /// master by index, and the other resolves the master from an occurrence id.
        /// </summary>
        protected internal virtual AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex) => throw new NotImplementedException();
        protected internal virtual AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex, PropertySet propertySet) => throw new NotImplementedException();
        protected internal virtual AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId) => throw new NotImplementedException();
        protected internal virtual AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId, PropertySet propertySet) => throw new NotImplementedException();
        protected internal virtual EmailMessageBase BindEmailMessage(ItemId itemId) => throw new NotImplementedException();
        protected internal virtual EmailMessageBase BindEmailMessage(ItemId id, PropertySet propertySet) => throw new NotImplementedException();
        /// <summary>
        /// Only the FolderId overload without a PropertySet is asynchronous; FolderBase.Bind and
        /// FolderBase.TryBind use this one.
        /// </summary>
        protected internal virtual Task<FolderBase> BindFolder(FolderId id) => throw new NotImplementedException();
        protected internal virtual FolderBase BindFolder(WellKnownFolderName name) => throw new NotImplementedException();
        protected internal virtual FolderBase BindFolder(FolderId id, PropertySet propertySet) => throw new NotImplementedException();
        protected internal virtual FolderBase BindFolder(WellKnownFolderName name, PropertySet propertySet) => throw new NotImplementedException();
        protected internal virtual ContactBase BindContact(ItemId id, PropertySet propertySet) => throw new NotImplementedException();
        /// <summary>
        /// Configuration binding shares the Bind name with item binding but has a different
        /// parameter list. It takes a configuration name, a parent folder given by id or by
        /// well-known name, and the properties to load.
        /// </summary>
        protected internal virtual UserConfigurationBase Bind(string name, FolderId parentFolderId, UserConfigurationProperties properties) => throw new NotImplementedException();
        protected internal virtual UserConfigurationBase Bind(string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties) => throw new NotImplementedException();
        /// <summary>
        /// BindPersona returns PersonaBase, which PersonaWrapper implements.
        /// </summary>
        protected internal virtual PersonaBase BindPersona(ItemId id, PropertySet propertySet) => throw new NotImplementedException();
        protected internal virtual PersonaBase BindPersona(ItemId id) => throw new NotImplementedException();
    }
}
