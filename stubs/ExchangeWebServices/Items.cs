// Stand-in for the EWS Managed API service objects (ServiceObject, Item, Appointment, messages, Folder, CalendarFolder, UserConfiguration), kept in the in-memory Exchange.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Models Exchange items, messages, appointments, folders and user configurations on top of an
    /// in-memory ExchangeService. Property getters read values from a per-object PropertyBag. An
    /// object that has an Id but lacks a property it did not request throws
    /// ServiceObjectPropertyException. Bind, Save, Update, Delete, Copy and Move each go straight
    /// to the matching ExchangeService call. In this stub many calendar and response operations
    /// only change local state, and several arguments are ignored, unlike the EWS Managed API,
    /// which sends these requests to the server.
    /// </summary>
    public abstract class ServiceObject
    {
        internal readonly PropertyBag propertyBag;
        internal ServiceObject(ExchangeService service) { Service = service ?? throw new ArgumentNullException(nameof(service)); propertyBag = new PropertyBag(); }
        public ExchangeService Service { get; }
        public abstract ServiceObjectSchema Schema { get; }
        internal abstract ServiceId ObjectId { get; }
        public bool IsNew => ObjectId == null;
        public bool IsDirty => propertyBag.updated.Count > 0;
        public object this[PropertyDefinitionBase propertyDefinition] => Get<object>(propertyDefinition);
        public bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue) => TryGetProperty<object>(propertyDefinition, out propertyValue);
        public virtual bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            propertyValue = default(T);
            if (!propertyBag.values.TryGetValue(propertyDefinition, out var value)) return false;
            propertyValue = Convert<T>(value);
            return true;
        }
        public Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions() => new Collection<PropertyDefinitionBase>(propertyBag.values.Keys.ToList());
        public void Load() => Load(ExchangeService.AllProperties);
        public void Load(PropertySet propertySet) => Reload(propertySet);
        internal abstract void Reload(PropertySet propertySet);
        internal static T Convert<T>(object value) => value == null ? default(T) : value is T t ? t : (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));

        internal T Get<T>(PropertyDefinitionBase property)
        {
            if (propertyBag.values.TryGetValue(property, out var value)) return Convert<T>(value);
            if (!IsNew && !propertyBag.IsRequestedProperty(property)) throw new ServiceObjectPropertyException(property);
            var created = typeof(T) == typeof(AttendeeCollection) ? new AttendeeCollection() : typeof(T) == typeof(ExtendedPropertyCollection) ? new ExtendedPropertyCollection() : (object)null;
            if (created != null) propertyBag.Load(property, created);
            return (T)created;
        }
        internal void Set(PropertyDefinitionBase property, object value) => propertyBag.Set(property, value);
    }

    public class Item : ServiceObject
    {
        internal Item(ExchangeService service) : base(service) { }
        public override ServiceObjectSchema Schema => new ItemSchema();
        internal override ServiceId ObjectId => propertyBag.values.TryGetValue(ItemSchema.Id, out var id) ? (ServiceId)id : null;
        internal virtual WellKnownFolderName DefaultFolder => WellKnownFolderName.Drafts;
        internal override void Reload(PropertySet propertySet) => Service.Reload(this, propertySet);

        public static Item Bind(ExchangeService service, ItemId id) => Bind(service, id, ExchangeService.AllProperties);
        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.BindItem<Item>(id, propertySet);

        public ItemId Id => Get<ItemId>(ItemSchema.Id);
        public FolderId ParentFolderId => Get<FolderId>(ItemSchema.ParentFolderId);
        public string Subject { get => Get<string>(ItemSchema.Subject); set => Set(ItemSchema.Subject, value); }
        public MessageBody Body { get => Get<MessageBody>(ItemSchema.Body); set => Set(ItemSchema.Body, value); }
        public Sensitivity Sensitivity { get => Get<Sensitivity>(ItemSchema.Sensitivity); set => Set(ItemSchema.Sensitivity, value); }
        public string DisplayTo => Get<string>(ItemSchema.DisplayTo);
        public string DisplayCc => Get<string>(ItemSchema.DisplayCc);
        public StringList Categories { get => Get<StringList>(ItemSchema.Categories); set => Set(ItemSchema.Categories, value); }
        public Importance Importance { get => Get<Importance>(ItemSchema.Importance); set => Set(ItemSchema.Importance, value); }
        public string ItemClass { get => Get<string>(ItemSchema.ItemClass); set => Set(ItemSchema.ItemClass, value); }
        public DateTime DateTimeCreated => Get<DateTime>(ItemSchema.DateTimeCreated);
        public DateTime DateTimeReceived => Get<DateTime>(ItemSchema.DateTimeReceived);
        public DateTime DateTimeSent => Get<DateTime>(ItemSchema.DateTimeSent);
        public DateTime LastModifiedTime => Get<DateTime>(ItemSchema.LastModifiedTime);
        public string LastModifiedName => Get<string>(ItemSchema.LastModifiedName);
        public string Culture { get => Get<string>(ItemSchema.Culture); set => Set(ItemSchema.Culture, value); }
        public string InReplyTo { get => Get<string>(ItemSchema.InReplyTo); set => Set(ItemSchema.InReplyTo, value); }
        public bool IsReminderSet { get => Get<bool>(ItemSchema.IsReminderSet); set => Set(ItemSchema.IsReminderSet, value); }
        public DateTime ReminderDueBy { get => Get<DateTime>(ItemSchema.ReminderDueBy); set => Set(ItemSchema.ReminderDueBy, value); }
        public int ReminderMinutesBeforeStart { get => Get<int>(ItemSchema.ReminderMinutesBeforeStart); set => Set(ItemSchema.ReminderMinutesBeforeStart, value); }
        public int Size => Get<int>(ItemSchema.Size);
        public bool HasAttachments => Get<bool>(ItemSchema.HasAttachments);
        public AttachmentCollection Attachments => Get<AttachmentCollection>(ItemSchema.Attachments) ?? new AttachmentCollection();
        public bool IsAssociated => Get<bool>(ItemSchema.IsAssociated);
        /// <summary>
        /// Always false in this stub, whereas in the EWS Managed API it is true for an item that is
        /// held inside an item attachment.
        /// </summary>
        public bool IsAttachment => false;
        public bool IsDraft => Get<bool>(ItemSchema.IsDraft);
        public bool IsFromMe => Get<bool>(ItemSchema.IsFromMe);
        public bool IsResend => Get<bool>(ItemSchema.IsResend);
        public bool IsSubmitted => Get<bool>(ItemSchema.IsSubmitted);
        public bool IsUnmodified => Get<bool>(ItemSchema.IsUnmodified);
        public ConversationId ConversationId => Get<ConversationId>(ItemSchema.ConversationId);
        public EffectiveRights EffectiveRights => Get<EffectiveRights>(ItemSchema.EffectiveRights);
        public MimeContent MimeContent { get => Get<MimeContent>(ItemSchema.MimeContent); set => Set(ItemSchema.MimeContent, value); }
        public MimeContentUTF8 MimeContentUTF8 { get => Get<MimeContentUTF8>(ItemSchema.MimeContentUTF8); set => Set(ItemSchema.MimeContentUTF8, value); }
        public InternetMessageHeaderCollection InternetMessageHeaders => Get<InternetMessageHeaderCollection>(ItemSchema.InternetMessageHeaders);
        public Flag Flag { get => Get<Flag>(ItemSchema.Flag); set => Set(ItemSchema.Flag, value); }
        public IconIndex IconIndex => Get<IconIndex>(ItemSchema.IconIndex);
        public ArchiveTag ArchiveTag { get => Get<ArchiveTag>(ItemSchema.ArchiveTag); set => Set(ItemSchema.ArchiveTag, value); }
        public PolicyTag PolicyTag { get => Get<PolicyTag>(ItemSchema.PolicyTag); set => Set(ItemSchema.PolicyTag, value); }
        public DateTime? RetentionDate => Get<DateTime?>(ItemSchema.RetentionDate);
        public string Preview => Get<string>(ItemSchema.Preview);
        public byte[] InstanceKey => Get<byte[]>(ItemSchema.InstanceKey);
        public byte[] StoreEntryId => Get<byte[]>(ItemSchema.StoreEntryId);
        public TextBody TextBody => Get<TextBody>(ItemSchema.TextBody);
        public UniqueBody UniqueBody => Get<UniqueBody>(ItemSchema.UniqueBody);
        public NormalizedBody NormalizedBody => Get<NormalizedBody>(ItemSchema.NormalizedBody);
        public EntityExtractionResult EntityExtractionResult => Get<EntityExtractionResult>(ItemSchema.EntityExtractionResult);
        public ResponseActions AllowedResponseActions => Get<ResponseActions>(ItemSchema.AllowedResponseActions);
        public string WebClientReadFormQueryString => Get<string>(ItemSchema.WebClientReadFormQueryString);
        public string WebClientEditFormQueryString => Get<string>(ItemSchema.WebClientEditFormQueryString);
        public ExtendedPropertyCollection ExtendedProperties => Get<ExtendedPropertyCollection>(ExchangeService.ExtendedPropertiesKey);

        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            if (!(propertyDefinition is ExtendedPropertyDefinition d)) return base.TryGetProperty(propertyDefinition, out propertyValue);
            var found = propertyBag.values.TryGetValue(ExchangeService.ExtendedPropertiesKey, out var c) ? ((ExtendedPropertyCollection)c).Find(d) : null;
            propertyValue = found == null ? default(T) : Convert<T>(found.Value);
            return found != null;
        }
        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) => ExtendedProperties.Set(extendedPropertyDefinition, value);
        public bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition) => ExtendedProperties.Remove(extendedPropertyDefinition);

        public void Save() => Service.SaveItem(this, null, SendInvitationsMode.SendToNone);
        public void Save(FolderId parentFolderId) => Service.SaveItem(this, parentFolderId, SendInvitationsMode.SendToNone);
        public void Save(WellKnownFolderName parentFolderName) => Save(new FolderId(parentFolderName));
        /// <summary>
        /// Both arguments are ignored and UpdateItem is called regardless. In the EWS Managed API,
        /// the conflict resolution mode decides how the update treats changes already made on the
        /// server.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) => Service.UpdateItem(this);
        public void Delete(DeleteMode deleteMode) => Service.DeleteItem(Id, deleteMode);
        /// <summary>
        /// The suppressReadReceipts argument is dropped here, unlike the EWS Managed API, which
        /// passes it along with the delete request.
        /// </summary>
        public void Delete(DeleteMode deleteMode, bool suppressReadReceipts) => Delete(deleteMode);
        public Item Copy(FolderId destinationFolderId) => Service.CopyItem(Id, destinationFolderId, false);
        public Item Copy(WellKnownFolderName destinationFolderName) => Copy(new FolderId(destinationFolderName));
        public Item Move(FolderId destinationFolderId) => Service.CopyItem(Id, destinationFolderId, true);
        public Item Move(WellKnownFolderName destinationFolderName) => Move(new FolderId(destinationFolderName));
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }
        public static new EmailMessage Bind(ExchangeService service, ItemId id) => Bind(service, id, ExchangeService.AllProperties);
        public static new EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.BindItem<EmailMessage>(id, propertySet);
    }

    public class MeetingResponse : EmailMessage { internal MeetingResponse(ExchangeService service) : base(service) { } }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }
        internal override WellKnownFolderName DefaultFolder => WellKnownFolderName.Contacts;
        public static Contact Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.BindItem<Contact>(id, propertySet);
    }

    public class Persona : Item
    {
        internal Persona(ExchangeService service) : base(service) { }
        public string PersonaType => Get<string>(ItemSchema.ItemClass);
        public static Persona Bind(ExchangeService service, ItemId id) => Bind(service, id, ExchangeService.AllProperties);
        public static new Persona Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.BindItem<Persona>(id, propertySet);
    }

    public sealed class CalendarActionResults { internal CalendarActionResults(Appointment appointment) { Appointment = appointment; } public Appointment Appointment { get; } }
    public class ResponseMessage { internal ResponseMessage() { } }
    public abstract class CalendarResponseMessage<TMessage> where TMessage : EmailMessage { internal CalendarResponseMessage() { } }
    public sealed class AcceptMeetingInvitationMessage : CalendarResponseMessage<MeetingResponse> { internal AcceptMeetingInvitationMessage() { } }
    public sealed class DeclineMeetingInvitationMessage : CalendarResponseMessage<MeetingResponse> { internal DeclineMeetingInvitationMessage() { } }
    public sealed class CancelMeetingMessage { internal CancelMeetingMessage() { } }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service) { }
        public override ServiceObjectSchema Schema => new AppointmentSchema();
        internal override WellKnownFolderName DefaultFolder => WellKnownFolderName.Calendar;
        public static new Appointment Bind(ExchangeService service, ItemId id) => Bind(service, id, ExchangeService.AllProperties);
        public static new Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.BindItem<Appointment>(id, propertySet);
        public static Appointment BindToOccurrence(ExchangeService service, ItemId recurringMasterId, int occurenceIndex) => BindToOccurrence(service, recurringMasterId, occurenceIndex, ExchangeService.AllProperties);
        public static Appointment BindToOccurrence(ExchangeService service, ItemId recurringMasterId, int occurenceIndex, PropertySet propertySet) => service.BindItem<Appointment>(new AppointmentOccurrenceId(recurringMasterId.UniqueId, occurenceIndex), propertySet);
        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId) => BindToRecurringMaster(service, occurrenceId, ExchangeService.AllProperties);
        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId, PropertySet propertySet) => service.BindRecurringMaster(occurrenceId, propertySet);

        public DateTime Start { get => Get<DateTime>(AppointmentSchema.Start); set => Set(AppointmentSchema.Start, value); }
        public DateTime End { get => Get<DateTime>(AppointmentSchema.End); set => Set(AppointmentSchema.End, value); }
        public DateTime OriginalStart => Get<DateTime>(AppointmentSchema.OriginalStart);
        public bool IsAllDayEvent { get => Get<bool>(AppointmentSchema.IsAllDayEvent); set => Set(AppointmentSchema.IsAllDayEvent, value); }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get => Get<LegacyFreeBusyStatus>(AppointmentSchema.LegacyFreeBusyStatus); set => Set(AppointmentSchema.LegacyFreeBusyStatus, value); }
        public string Location { get => Get<string>(AppointmentSchema.Location); set => Set(AppointmentSchema.Location, value); }
        public string When => Get<string>(AppointmentSchema.When);
        public bool IsMeeting => Get<bool>(AppointmentSchema.IsMeeting);
        public bool IsCancelled => Get<bool>(AppointmentSchema.IsCancelled);
        public bool IsRecurring => Get<bool>(AppointmentSchema.IsRecurring);
        public bool MeetingRequestWasSent => Get<bool>(AppointmentSchema.MeetingRequestWasSent);
        public bool IsResponseRequested { get => Get<bool>(AppointmentSchema.IsResponseRequested); set => Set(AppointmentSchema.IsResponseRequested, value); }
        public AppointmentType AppointmentType => Get<AppointmentType>(AppointmentSchema.AppointmentType);
        public MeetingResponseType MyResponseType => Get<MeetingResponseType>(AppointmentSchema.MyResponseType);
        public EmailAddress Organizer => Get<EmailAddress>(AppointmentSchema.Organizer);
        public AttendeeCollection RequiredAttendees => Get<AttendeeCollection>(AppointmentSchema.RequiredAttendees);
        public AttendeeCollection OptionalAttendees => Get<AttendeeCollection>(AppointmentSchema.OptionalAttendees);
        public AttendeeCollection Resources => Get<AttendeeCollection>(AppointmentSchema.Resources);
        public int ConflictingMeetingCount => Get<int>(AppointmentSchema.ConflictingMeetingCount);
        public int AdjacentMeetingCount => Get<int>(AppointmentSchema.AdjacentMeetingCount);
        public ItemCollection<Appointment> ConflictingMeetings => Get<ItemCollection<Appointment>>(AppointmentSchema.ConflictingMeetings);
        public ItemCollection<Appointment> AdjacentMeetings => Get<ItemCollection<Appointment>>(AppointmentSchema.AdjacentMeetings);
        public TimeSpan Duration => Get<TimeSpan>(AppointmentSchema.Duration);
        public string TimeZone => Get<string>(AppointmentSchema.TimeZone);
        public DateTime AppointmentReplyTime => Get<DateTime>(AppointmentSchema.AppointmentReplyTime);
        public int AppointmentSequenceNumber => Get<int>(AppointmentSchema.AppointmentSequenceNumber);
        public int AppointmentState => Get<int>(AppointmentSchema.AppointmentState);
        public Recurrence Recurrence { get => Get<Recurrence>(AppointmentSchema.Recurrence); set => Set(AppointmentSchema.Recurrence, value); }
        public OccurrenceInfo FirstOccurrence => Get<OccurrenceInfo>(AppointmentSchema.FirstOccurrence);
        public OccurrenceInfo LastOccurrence => Get<OccurrenceInfo>(AppointmentSchema.LastOccurrence);
        public OccurrenceInfoCollection ModifiedOccurrences => Get<OccurrenceInfoCollection>(AppointmentSchema.ModifiedOccurrences);
        public DeletedOccurrenceInfoCollection DeletedOccurrences => Get<DeletedOccurrenceInfoCollection>(AppointmentSchema.DeletedOccurrences);
        public TimeZoneInfo StartTimeZone { get => Get<TimeZoneInfo>(AppointmentSchema.StartTimeZone); set => Set(AppointmentSchema.StartTimeZone, value); }
        public TimeZoneInfo EndTimeZone { get => Get<TimeZoneInfo>(AppointmentSchema.EndTimeZone); set => Set(AppointmentSchema.EndTimeZone, value); }
        public int ConferenceType { get => Get<int>(AppointmentSchema.ConferenceType); set => Set(AppointmentSchema.ConferenceType, value); }
        public bool AllowNewTimeProposal { get => Get<bool>(AppointmentSchema.AllowNewTimeProposal); set => Set(AppointmentSchema.AllowNewTimeProposal, value); }
        public bool IsOnlineMeeting { get => Get<bool>(AppointmentSchema.IsOnlineMeeting); set => Set(AppointmentSchema.IsOnlineMeeting, value); }
        public string MeetingWorkspaceUrl { get => Get<string>(AppointmentSchema.MeetingWorkspaceUrl); set => Set(AppointmentSchema.MeetingWorkspaceUrl, value); }
        public string NetShowUrl { get => Get<string>(AppointmentSchema.NetShowUrl); set => Set(AppointmentSchema.NetShowUrl, value); }
        public string ICalUid { get => Get<string>(AppointmentSchema.ICalUid); set => Set(AppointmentSchema.ICalUid, value); }
        public DateTime? ICalRecurrenceId => Get<DateTime?>(AppointmentSchema.ICalRecurrenceId);
        public DateTime? ICalDateTimeStamp => Get<DateTime?>(AppointmentSchema.ICalDateTimeStamp);
        public EnhancedLocation EnhancedLocation { get => Get<EnhancedLocation>(AppointmentSchema.EnhancedLocation); set => Set(AppointmentSchema.EnhancedLocation, value); }
        public string JoinOnlineMeetingUrl => Get<string>(AppointmentSchema.JoinOnlineMeetingUrl);
        public OnlineMeetingSettings OnlineMeetingSettings => Get<OnlineMeetingSettings>(AppointmentSchema.OnlineMeetingSettings);

        public void Save(SendInvitationsMode sendInvitationsMode) => Service.SaveItem(this, null, sendInvitationsMode);
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) => Service.SaveItem(this, destinationFolderId, sendInvitationsMode);
        public void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode) => Save(new FolderId(destinationFolderName), sendInvitationsMode);
        /// <summary>
        /// The conflict resolution mode and the invitation or cancellation mode are both ignored.
        /// No meeting updates are sent to attendees, as they are in the EWS Managed API.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode) => Service.UpdateItem(this);
        /// <summary>
        /// The cancellation mode is ignored, so deleting a meeting here sends no cancellations to
        /// attendees, unlike the EWS Managed API.
        /// </summary>
        public void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode) => Service.DeleteItem(Id, deleteMode);
        /// <summary>
        /// The sendResponse argument is ignored. Accepting only records MyResponseType and updates
        /// the stored item, whereas the EWS Managed API sends an accept response to the organizer
        /// when sendResponse is true.
        /// </summary>
        public CalendarActionResults Accept(bool sendResponse) => Respond(MeetingResponseType.Accept);
        public CalendarActionResults AcceptTentatively(bool sendResponse) => Respond(MeetingResponseType.Tentative);
        /// <summary>
        /// The sendResponse argument is ignored and the item is simply moved to Deleted Items. No
        /// decline response reaches the organizer, as it would in the EWS Managed API.
        /// </summary>
        public CalendarActionResults Decline(bool sendResponse) { Service.DeleteItem(Id, DeleteMode.MoveToDeletedItems); return new CalendarActionResults(this); }
        public CalendarActionResults CancelMeeting() => CancelMeeting(null);
        /// <summary>
        /// The message text is ignored. Cancelling only sets IsCancelled, saves the item and moves
        /// it to Deleted Items, while the EWS Managed API sends a cancellation to the attendees.
        /// </summary>
        public CalendarActionResults CancelMeeting(string cancellationMessageText) { Set(AppointmentSchema.IsCancelled, true); Service.UpdateItem(this); Service.DeleteItem(Id, DeleteMode.MoveToDeletedItems); return new CalendarActionResults(this); }
        /// <summary>
        /// The tentative flag is ignored and an empty message object comes back. In the EWS Managed
        /// API, the returned message can be edited and sent as an accept or tentative response.
        /// </summary>
        public AcceptMeetingInvitationMessage CreateAcceptMessage(bool tentative) => new AcceptMeetingInvitationMessage();
        public CancelMeetingMessage CreateCancelMeetingMessage() => new CancelMeetingMessage();
        public DeclineMeetingInvitationMessage CreateDeclineMessage() => new DeclineMeetingInvitationMessage();
        /// <summary>
        /// Forward and reply objects here carry no recipients or body and cannot be sent, unlike
        /// the EWS Managed API response messages.
        /// </summary>
        public ResponseMessage CreateForward() => new ResponseMessage();
        public ResponseMessage CreateReply(bool replyAll) => new ResponseMessage();
        public void Forward(MessageBody bodyPrefix, params EmailAddress[] toRecipients) => Forward(bodyPrefix, (IEnumerable<EmailAddress>)toRecipients);
        public void Forward(MessageBody bodyPrefix, IEnumerable<EmailAddress> toRecipients) => Service.SendCopy(this, "FW: ", bodyPrefix, toRecipients);
        /// <summary>
        /// The replyAll argument is ignored and the copy always goes to the organizer alone. In the
        /// EWS Managed API, replyAll also addresses the other recipients.
        /// </summary>
        public void Reply(MessageBody bodyPrefix, bool replyAll) => Service.SendCopy(this, "RE: ", bodyPrefix, new[] { Organizer });
        private CalendarActionResults Respond(MeetingResponseType response) { Set(AppointmentSchema.MyResponseType, response); Service.UpdateItem(this); return new CalendarActionResults(this); }
    }

    public sealed class ItemCollection<TItem> : IEnumerable<TItem> where TItem : Item
    {
        private readonly List<TItem> _items;
        internal ItemCollection(IEnumerable<TItem> items) { _items = items.ToList(); }
        public int Count => _items.Count;
        public IEnumerator<TItem> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Folder : ServiceObject
    {
        internal Folder(ExchangeService service) : base(service) { }
        public override ServiceObjectSchema Schema => new FolderSchema();
        internal override ServiceId ObjectId => Id;
        /// <summary>
        /// The empty body means Load on a folder reads nothing, whereas in the EWS Managed API Load
        /// fetches the requested properties from the server.
        /// </summary>
        internal override void Reload(PropertySet propertySet) { }
        public static Folder Bind(ExchangeService service, FolderId id) => service.BindFolder(id);
        /// <summary>
        /// The property set is ignored and the folder is bound as it is stored. In the EWS Managed
        /// API, only the requested properties are loaded.
        /// </summary>
        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet) => service.BindFolder(id);
        public static Folder Bind(ExchangeService service, WellKnownFolderName name) => service.BindFolder(new FolderId(name));
        public static Folder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet) => service.BindFolder(new FolderId(name));
        public FolderId Id => Get<FolderId>(FolderSchema.Id);
        public string DisplayName => Get<string>(FolderSchema.DisplayName);
        public FolderPermissionCollection Permissions => Get<FolderPermissionCollection>(FolderSchema.Permissions);
        public EffectiveRights EffectiveRights => Get<EffectiveRights>(FolderSchema.EffectiveRights);
    }

    public class CalendarFolder : Folder
    {
        internal CalendarFolder(ExchangeService service) : base(service) { }
        public FindItemsResults<Appointment> FindAppointments(CalendarView view) => Service.FindAppointments(Id, view);
    }

    public class UserConfiguration
    {
        private readonly ExchangeService _service;
        internal bool isDirty;
        private byte[] _xmlData, _binaryData;
        public UserConfiguration(ExchangeService service) { _service = service ?? throw new ArgumentNullException(nameof(service)); Dictionary = new UserConfigurationDictionary(this); }
        public static UserConfiguration Bind(ExchangeService service, string name, FolderId parentFolderId, UserConfigurationProperties properties) => service.BindUserConfiguration(name, parentFolderId, properties);
        public static UserConfiguration Bind(ExchangeService service, string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties) => Bind(service, name, new FolderId(parentFolderName), properties);
        public string Name { get; internal set; }
        public FolderId ParentFolderId { get; internal set; }
        public ItemId ItemId { get; internal set; }
        public UserConfigurationDictionary Dictionary { get; }
        public byte[] XmlData { get => _xmlData; set { _xmlData = value; isDirty = true; } }
        public byte[] BinaryData { get => _binaryData; set { _binaryData = value; isDirty = true; } }
        public bool IsDirty => isDirty;
        public void Save(string name, FolderId parentFolderId) => _service.SaveUserConfiguration(this, name, parentFolderId);
        public void Save(string name, WellKnownFolderName parentFolderName) => Save(name, new FolderId(parentFolderName));
        public void Update() => _service.SaveUserConfiguration(this, Name, ParentFolderId);
        public void Delete() => _service.DeleteUserConfiguration(this);
        public void Load(UserConfigurationProperties properties) => _service.LoadUserConfiguration(this, properties);
    }

    public sealed class UserConfigurationDictionary : IEnumerable
    {
        private readonly UserConfiguration _owner;
        internal readonly Dictionary<object, object> Entries = new Dictionary<object, object>();
        internal UserConfigurationDictionary(UserConfiguration owner) { _owner = owner; }
        public object this[object key] { get => Entries[key]; set { Entries[key] = value; _owner.isDirty = true; } }
        public int Count => Entries.Count;
        public void Add(object key, object value) { Entries.Add(key, value); _owner.isDirty = true; }
        public bool ContainsKey(object key) => Entries.ContainsKey(key);
        public bool TryGetValue(object key, out object value) => Entries.TryGetValue(key, out value);
        public bool Remove(object key) { _owner.isDirty = true; return Entries.Remove(key); }
        public void Clear() { Entries.Clear(); _owner.isDirty = true; }
        public IEnumerator GetEnumerator() => Entries.GetEnumerator();
    }
}
