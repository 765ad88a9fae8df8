/*
 * Adapts a live EWS ExchangeService to the AbstractExchangeServiceWrapper surface, so callers work
 * with wrapper types instead of the managed API's concrete classes. Settings properties forward
 * reads and writes straight to the held service. Each operation runs its native call through
 * Execute and then wraps the result, passing this wrapper along so that contained objects are
 * wrapped through the same instance. Static EWS Bind calls that need a service argument become
 * instance methods that supply the held service. The held service can be swapped through
 * SetExchangeService, which carries tracing over from the previous one.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ExchangeWebServicesAbstractions
{
    public class ExchangeServiceWrapper : AbstractExchangeServiceWrapper
    {
        /// <summary>
        /// The one native service that every member reads, writes and calls; it is assigned only in
        /// SetExchangeService, which rejects null, so it is never null once the constructor has
        /// returned.
        /// </summary>
        private ExchangeService _service;
        /// <summary>
        /// Reads the field on each access, so the base class and derived types see the newest
        /// service after a swap.
        /// </summary>
        protected internal override ExchangeService Service => _service;

        /// <summary>
        /// Delegates to SetExchangeService so the null check applies here too; on this first call
        /// there is no previous service, so no trace settings are copied.
        /// </summary>
        public ExchangeServiceWrapper(ExchangeService service)
        {
            SetExchangeService(service);
        }

        /// <summary>
        /// Replaces the held service while keeping tracing continuous: if the previous service had
        /// a trace listener, the new service gets that listener and the old TraceEnabled value.
        /// Only those two settings carry over; Credentials, Url, TraceFlags and the rest stay as
        /// configured on the incoming service. Example: the old service has a listener with
        /// TraceEnabled false and the new one has TraceEnabled true, so the new service ends up
        /// with the old listener and tracing off.
        /// </summary>
        protected void SetExchangeService(ExchangeService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));

            ITraceListener listener = null;
            // The old listener must be read before _service is overwritten below, or the previous
            // settings could no longer be reached.
            if (_service != null) listener = _service.TraceListener;

            // When the previous service had no listener, the new service's own trace setup is left
            // alone, even if the old service had TraceEnabled set.
            if (listener != null)
            {
                service.TraceListener = listener;
                service.TraceEnabled = _service.TraceEnabled;
            }

            _service = service;
        }

        #region Property Wrappers

        /// <summary>
        /// Every property in this region passes straight through to the current _service with no
        /// caching. A value set here belongs to that service only and is not reapplied if
        /// SetExchangeService later installs a different one.
        /// </summary>
        public override string ConnectionGroupName
        {
            get
            {
                return _service.ConnectionGroupName;
            }
            set
            {
                _service.ConnectionGroupName = value;
            }
        }
        public override CookieContainer CookieContainer
        {
            get
            {
                return _service.CookieContainer;
            }
            set
            {
                _service.CookieContainer = value;
            }
        }
        public override ExchangeCredentials Credentials
        {
            get
            {
                return _service.Credentials;
            }
            set
            {
                _service.Credentials = value;
            }
        }
        /// <summary>
        /// This property, RequestedServerVersion, ServerInfo and TimeZone have getters only, so the
        /// wrapper offers no way to assign them.
        /// </summary>
        public override IDictionary<string, string> HttpHeaders
        {
            get
            {
                return _service.HttpHeaders;
            }
        }
        public override ImpersonatedUserId ImpersonatedUserId
        {
            get
            {
                return _service.ImpersonatedUserId;
            }
            set
            {
                _service.ImpersonatedUserId = value;
            }
        }
        public override bool KeepAlive
        {
            get
            {
                return _service.KeepAlive;
            }
            set
            {
                _service.KeepAlive = value;
            }
        }
        public override bool PreAuthenticate
        {
            get
            {
                return _service.PreAuthenticate;
            }
            set
            {
                _service.PreAuthenticate = value;
            }
        }
        public override ExchangeVersion RequestedServerVersion
        {
            get
            {
                return _service.RequestedServerVersion;
            }
        }
        public override ExchangeServerInfo ServerInfo
        {
            get
            {
                return _service.ServerInfo;
            }
        }
        public override int Timeout
        {
            get
            {
                return _service.Timeout;
            }
            set
            {
                _service.Timeout = value;
            }
        }
        public override TimeZoneInfo TimeZone
        {
            get
            {
                return _service.TimeZone;
            }
        }
        public override bool TraceEnabled
        {
            get
            {
                return _service.TraceEnabled;
            }
            set
            {
                _service.TraceEnabled = value;
            }
        }
        public override TraceFlags TraceFlags
        {
            get
            {
                return _service.TraceFlags;
            }
            set
            {
                _service.TraceFlags = value;
            }
        }
        public override ITraceListener TraceListener
        {
            get
            {
                return _service.TraceListener;
            }
            set
            {
                _service.TraceListener = value;
            }
        }
        public override bool UseDefaultCredentials
        {
            get
            {
                return _service.UseDefaultCredentials;
            }
            set
            {
                _service.UseDefaultCredentials = value;
            }
        }
        public override string UserAgent
        {
            get
            {
                return _service.UserAgent;
            }
            set
            {
                _service.UserAgent = value;
            }
        }
        public override Uri Url
        {
            get
            {
                return _service.Url;
            }
            set
            {
                _service.Url = value;
            }
        }
        public override IWebProxy WebProxy
        {
            get
            {
                return _service.WebProxy;
            }
            set
            {
                _service.WebProxy = value;
            }
        }

        #endregion

        #region Method Wrappers

        /// <summary>
        /// Each method in this region runs the native call inside Execute. Where the API returns a
        /// collection or subscription, the method wraps it in the matching wrapper type along with
        /// this service wrapper, which the wrapper uses to wrap contained objects, as
        /// FindItemsResultsWrapper does. Example: BindToItems yields GetItemResponse entries that
        /// are exposed as GetItemResponseBase.
        /// </summary>
        public override ServiceResponseCollectionBase<GetItemResponseBase> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            return new ServiceResponseCollectionWrapper<GetItemResponseBase, GetItemResponse>(Execute(() => { return _service.BindToItems(itemIds, propertySet); }), this);
        }
        /// <summary>
        /// ConvertId, ExpandGroup and GetRoomLists return the API's own result types without
        /// wrapping; they only pass through Execute.
        /// </summary>
        public override AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            return Execute(() => { return _service.ConvertId(id, destinationFormat); });
        }
        public override ExpandGroupResults ExpandGroup(EmailAddress emailAddress)
        {
            return Execute(() => { return _service.ExpandGroup(emailAddress); });
        }
        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            return new FindItemsResultsWrapper<AppointmentBase, Appointment>(Execute(() => { return _service.FindAppointments(parentFolderId, calendarView); }), this);
        }
        public override FindItemsResultsBase<ItemBase> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view)
        {
            return new FindItemsResultsWrapper<ItemBase, Item>(Execute(() => { return _service.FindItems(parentFolderId, searchFilter, view); }), this);
        }
        public override EmailAddressCollection GetRoomLists()
        {
            return Execute(() => { return _service.GetRoomLists(); });
        }
        /// <summary>
        /// The request runs synchronously inside Execute before Task.FromResult builds an already
        /// completed task, so the caller waits for the whole request even though the signature is
        /// asynchronous. Both ResolveName overloads and BindFolder(FolderId) behave the same way.
        /// </summary>
        public override Task<Collection<EmailAddress>> GetRooms(EmailAddress emailAddress)
        {
            return Task.FromResult(Execute(() => { return _service.GetRooms(emailAddress); }));
        }
        public override Task<NameResolutionCollectionBase> ResolveName(string nameToResolve)
        {
            // The explicit type argument is needed because Task<T> is not covariant:
            // Task.FromResult must produce Task<NameResolutionCollectionBase>, not a task of the
            // wrapper's concrete type.
            return Task.FromResult<NameResolutionCollectionBase>(new NameResolutionCollectionWrapper(Execute(() => { return _service.ResolveName(nameToResolve); })));
        }
        public override Task<NameResolutionCollectionBase> ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            return Task.FromResult<NameResolutionCollectionBase>(new NameResolutionCollectionWrapper(Execute(() => { return _service.ResolveName(nameToResolve, searchScope, returnContactDetails); })));
        }
        public override StreamingSubscriptionBase SubscribeToStreamingNotifications(IEnumerable<FolderId> folderIds, params EventType[] eventTypes)
        {
            return new StreamingSubscriptionWrapper(Execute(() => { return _service.SubscribeToStreamingNotifications(folderIds, eventTypes); }), this);
        }
        public override ChangeCollectionBase<ItemChangeBase> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState)
        {
            return new ChangeCollectionWrapper<ItemChangeBase, ItemChange>(Execute(() => { return _service.SyncFolderItems(syncFolderId, propertySet, ignoredItemIds, maxChangesReturned, syncScope, syncState); }), this);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The factory methods build new native objects bound to whichever service is held at the
        /// moment of the call, then return them wrapped. These constructions are not routed through
        /// Execute. The appointment goes through CreateWrapperFor, while the connection and user
        /// configuration wrappers are constructed directly with this.
        /// </summary>
        public override AppointmentBase CreateAppointment()
        {
            return CreateWrapperFor<AppointmentBase>(new Appointment(_service));
        }
        /// <summary>
        /// lifetime is handed to the native StreamingSubscriptionConnection constructor exactly as
        /// given; no range check happens here.
        /// </summary>
        public override StreamingSubscriptionConnectionBase CreateStreamingSubscriptionConnection(int lifetime)
        {
            return new StreamingSubscriptionConnectionWrapper(new StreamingSubscriptionConnection(_service, lifetime), this);
        }
        public override UserConfigurationBase CreateUserConfiguration()
        {
            return new UserConfigurationWrapper(new UserConfiguration(_service), this);
        }

        #endregion

        #region Static Equivalent Replacements

        /// <summary>
        /// Replaces the managed API's static Bind methods, which take a service as their first
        /// argument, with instance methods that supply the held _service, run the call through
        /// Execute and wrap the result. Because they are protected internal, only this assembly and
        /// derived classes can call them.
        /// </summary>
        protected internal override ItemBase Bind(ItemId id)
        {
            return CreateWrapperFor(Execute(() => { return Item.Bind(_service, id); }));
        }
        protected internal override ItemBase Bind(ItemId id, PropertySet propertySet)
        {
            return CreateWrapperFor(Execute(() => { return Item.Bind(_service, id, propertySet); }));
        }
        /// <summary>
        /// The AppointmentBase type argument makes CreateWrapperFor return the appointment wrapper
        /// type that this method declares, where the non-generic call in Bind above yields
        /// ItemBase.
        /// </summary>
        protected internal override AppointmentBase BindAppointment(ItemId id)
        {
            return CreateWrapperFor<AppointmentBase>(Execute(() => { return Appointment.Bind(_service, id); }));
        }
        protected internal override AppointmentBase BindAppointment(ItemId id, PropertySet propertySet)
        {
            return CreateWrapperFor<AppointmentBase>(Execute(() => { return Appointment.Bind(_service, id, propertySet); }));
        }
        protected internal override AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex)
        {
            return CreateWrapperFor<AppointmentBase>(Execute(() => { return Appointment.BindToOccurrence(_service, recurringMasterId, occurenceIndex); }));
        }
        protected internal override AppointmentBase BindAppointmentToOccurrence(ItemId recurringMasterId, int occurenceIndex, PropertySet propertySet)
        {
            return CreateWrapperFor<AppointmentBase>(Execute(() => { return Appointment.BindToOccurrence(_service, recurringMasterId, occurenceIndex, propertySet); }));
        }
        protected internal override AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId)
        {
            return CreateWrapperFor<AppointmentBase>(Execute(() => { return Appointment.BindToRecurringMaster(_service, occurrenceId); }));
        }
        protected internal override AppointmentBase BindAppointmentToRecurringMaster(ItemId occurrenceId, PropertySet propertySet)
        {
            return CreateWrapperFor<AppointmentBase>(Execute(() => { return Appointment.BindToRecurringMaster(_service, occurrenceId, propertySet); }));
        }
        protected internal override EmailMessageBase BindEmailMessage(ItemId itemId)
        {
            return CreateWrapperFor<EmailMessageBase>(Execute(() => { return EmailMessage.Bind(_service, itemId); }));
        }
        protected internal override EmailMessageBase BindEmailMessage(ItemId id, PropertySet propertySet)
        {
            return CreateWrapperFor<EmailMessageBase>(Execute(() => { return EmailMessage.Bind(_service, id, propertySet); }));
        }
        /// <summary>
        /// Unlike the other BindFolder overloads, this one returns a Task, but the bind still
        /// finishes synchronously before Task.FromResult wraps the result.
        /// </summary>
        protected internal override Task<FolderBase> BindFolder(FolderId id)
        {
            return Task.FromResult(CreateWrapperFor(Execute(() => { return Folder.Bind(_service, id); })));
        }
        protected internal override FolderBase BindFolder(WellKnownFolderName name)
        {
            return CreateWrapperFor(Execute(() => { return Folder.Bind(_service, name); }));
        }
        protected internal override FolderBase BindFolder(FolderId id, PropertySet propertySet)
        {
            return CreateWrapperFor(Execute(() => { return Folder.Bind(_service, id, propertySet); }));
        }
        protected internal override FolderBase BindFolder(WellKnownFolderName name, PropertySet propertySet)
        {
            return CreateWrapperFor(Execute(() => { return Folder.Bind(_service, name, propertySet); }));
        }
        protected internal override ContactBase BindContact(ItemId id, PropertySet propertySet)
        {
            return CreateWrapperFor<ContactBase>(Execute(() => { return Contact.Bind(_service, id, propertySet); }));
        }
        /// <summary>
        /// User configurations and personas are wrapped by constructing their wrapper classes
        /// directly with this, not through CreateWrapperFor.
        /// </summary>
        protected internal override UserConfigurationBase Bind(string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            return new UserConfigurationWrapper(Execute(() => { return UserConfiguration.Bind(_service, name, parentFolderId, properties); }), this);
        }
        protected internal override UserConfigurationBase Bind(string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties)
        {
            return new UserConfigurationWrapper(Execute(() => { return UserConfiguration.Bind(_service, name, parentFolderName, properties); }), this);
        }
        protected internal override PersonaBase BindPersona(ItemId id, PropertySet propertySet)
        {
            return new PersonaWrapper(Execute(() => { return Persona.Bind(_service, id, propertySet); }), this);
        }
        protected internal override PersonaBase BindPersona(ItemId id)
        {
            return new PersonaWrapper(Execute(() => { return Persona.Bind(_service, id); }), this);
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Prefixes the input with smtp: and calls the virtual ResolveName, so a subclass override
        /// of ResolveName is used here. It keeps the first resolution whose mailbox type is Mailbox
        /// and skips groups, contacts and other types. Example: if a name resolves to a public
        /// group and then a user mailbox, the result is the mailbox's Address. If no entry is a
        /// plain mailbox, the method returns an empty string rather than null.
        /// </summary>
        public override async Task<string> GetPrimarySmtpAddress(string email)
        {
            var resolution = (await ResolveName("smtp:" + email))
                .Where(res => res.Mailbox.MailboxType == MailboxType.Mailbox)
                .FirstOrDefault();

            return resolution == null ? "" : resolution.Mailbox.Address;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Every native call in this class passes through these two hooks. They invoke the delegate
        /// on the calling thread, so exceptions from the API propagate unchanged. A subclass can
        /// override them to change how every operation runs at once.
        /// </summary>
        protected internal virtual void Execute(Action action)
        {
            action();
        }
        protected internal virtual T Execute<T>(Func<T> action)
        {
            return action();
        }

        #endregion
    }
}
