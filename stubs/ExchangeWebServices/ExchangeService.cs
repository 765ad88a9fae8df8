// Stand-in for the EWS Managed API ExchangeService: every call goes to the process-wide in-memory Exchange (EwsStandIn) as the authenticated, possibly impersonated, user.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class ExchangeService : ExchangeServiceBase
    {
        internal static readonly PropertySet AllProperties = new PropertySet(BasePropertySet.FirstClassProperties);
        internal static readonly PropertyDefinition ExtendedPropertiesKey = new PropertyDefinition("ExtendedProperty");

        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone) : base(requestedServerVersion) { TimeZone = timeZone ?? TimeZoneInfo.Local; }
        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public TimeZoneInfo TimeZone { get; }
        public DateTimePrecision DateTimePrecision { get; set; }

        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView) => Call((x, acting) =>
        {
            var (box, folder) = x.Resolve(parentFolderId, acting, EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            DateTime start = ToUtc(calendarView.StartDate, TimeZone), end = ToUtc(calendarView.EndDate, TimeZone);
            var found = x.ItemsIn(box, folder).Where(s => s.Kind == typeof(Appointment) && (DateTime)s.Values[AppointmentSchema.Start] < end && (DateTime)s.Values[AppointmentSchema.End] > start)
                .OrderBy(s => (DateTime)s.Values[AppointmentSchema.Start]).ToList();
            var taken = found.Take(calendarView.MaxItemsReturned ?? int.MaxValue).Select(s => Materialize<Appointment>(x, s, calendarView.PropertySet, acting)).ToList();
            return new FindItemsResults<Appointment>(taken, found.Count, taken.Count < found.Count, null);
        });

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view) => Call((x, acting) =>
        {
            var (box, folder) = x.Resolve(parentFolderId, acting, EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            var found = x.ItemsIn(box, folder).Where(s => searchFilter == null || searchFilter.Matches(Materialize<Item>(x, s, null, acting, true))).ToList();
            var paged = view as PagedView;
            int offset = paged?.Offset ?? 0, size = paged?.PageSize ?? found.Count;
            var page = found.Skip(offset).Take(size).Select(s => Materialize<Item>(x, s, view?.PropertySet, acting)).ToList();
            var more = offset + page.Count < found.Count;
            return new FindItemsResults<Item>(page, found.Count, more, more ? offset + page.Count : (int?)null);
        });

        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet) => Call((x, acting) =>
            new ServiceResponseCollection<GetItemResponse>(itemIds.Select(id =>
            {
                try { return new GetItemResponse(BindStored(x, id, propertySet, acting)); }
                catch (ServiceResponseException e) { return new GetItemResponse(new SoapFaultDetails(e.ErrorCode, e.Message, e.Response.ErrorDetails)); }
            })));

        public NameResolutionCollection ResolveName(string nameToResolve) => ResolveName(nameToResolve, ResolveNameSearchLocation.ContactsThenDirectory, false);
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails) => Call((x, acting) =>
        {
            if (acting == null && searchScope != ResolveNameSearchLocation.DirectoryOnly) throw MissingEmailAddress();
            var name = nameToResolve.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase) ? nameToResolve.Substring(5) : nameToResolve;
            var exact = x.Boxes.Values.Where(b => string.Equals(b.Address, name, StringComparison.OrdinalIgnoreCase)).ToList();
            var matches = exact.Count > 0 ? exact : x.Boxes.Values.Where(b => b.Address.StartsWith(name, StringComparison.OrdinalIgnoreCase)
                || (b.Name ?? "").Split(' ').Any(w => w.StartsWith(name, StringComparison.OrdinalIgnoreCase)) || (b.Name ?? "").StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();
            return new NameResolutionCollection(matches.Take(100).Select(b => new NameResolution(b.ToEmailAddress())));
        });

        public EmailAddressCollection GetRoomLists() => Call((x, acting) =>
        {
            var lists = new EmailAddressCollection();
            foreach (var b in x.Boxes.Values.Where(b => b.Kind == "roomList")) lists.Add(b.ToEmailAddress());
            return lists;
        });

        public Collection<EmailAddress> GetRooms(EmailAddress roomList) => Call((x, acting) =>
            new Collection<EmailAddress>(x.Boxes.TryGetValue(roomList.Address ?? "", out var list) ? list.Members.Where(m => m.Kind == "room").Select(m => m.ToEmailAddress()).ToList() : new List<EmailAddress>()));

        /// <summary>
        /// Only entries whose kind is "roomList" expand; any other address fails with
        /// ErrorNameResolutionNoResults, whereas Exchange expands ordinary distribution groups too.
        /// </summary>
        public ExpandGroupResults ExpandGroup(EmailAddress emailAddress) => Call((x, acting) =>
            x.Boxes.TryGetValue(emailAddress.Address ?? "", out var group) && group.Kind == "roomList" ? new ExpandGroupResults(group.Members.Select(m => m.ToEmailAddress()))
                : throw Error(ServiceError.ErrorNameResolutionNoResults, "No results were found."));

        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat) => Call((x, acting) =>
        {
            var alternate = (AlternateId)id;
            if (!x.Boxes.ContainsKey(alternate.Mailbox ?? "")) throw NonExistentMailbox(alternate.Mailbox);
            return new AlternateId(destinationFormat, InMemoryExchange.EncodeId(InMemoryExchange.DecodeId(alternate.UniqueId, alternate.Format), destinationFormat), alternate.Mailbox);
        });

        public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState) => Call((x, acting) =>
        {
            var (box, folder) = x.Resolve(syncFolderId, acting, EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            long since = 0;
            // Sync state here is the decimal text of this store's change sequence number; Exchange
            // instead returns an opaque sync-state string, so callers should not parse or build
            // one.
            if (!string.IsNullOrEmpty(syncState) && !long.TryParse(syncState, out since)) throw Error(ServiceError.ErrorInvalidSyncStateData, "Synchronization state data is corrupt or otherwise invalid.");
            var ignored = new HashSet<string>((ignoredItemIds ?? Enumerable.Empty<ItemId>()).Select(i => i.UniqueId));
            var groups = box.Log.Where(e => e.Folder == folder && e.Seq > since).GroupBy(e => e.Id).Select(g => new { Id = g.Key, Last = g.Last(), Created = g.Any(e => e.Type == ChangeType.Create) }).OrderBy(g => g.Last.Seq).ToList();
            var changes = new List<ItemChange>();
            long state = x.Sequence;
            foreach (var g in groups)
            {
                if (changes.Count == maxChangesReturned) { state = changes.Count == 0 ? since : groups[groups.IndexOf(g) - 1].Last.Seq; break; }
                var type = g.Last.Type == ChangeType.Delete ? ChangeType.Delete : g.Created ? ChangeType.Create : ChangeType.Update;
                if ((type == ChangeType.Delete && g.Created) || ignored.Contains(g.Id)) continue;
                var item = type == ChangeType.Delete || !x.Items.TryGetValue(g.Id, out var stored) ? null : Materialize<Item>(x, stored, propertySet, acting);
                changes.Add(new ItemChange(type, new ItemId(g.Id), item));
            }
            return new ChangeCollection<ItemChange>(changes, state.ToString(), state < x.Sequence);
        });

        public StreamingSubscription SubscribeToStreamingNotifications(IEnumerable<FolderId> folderIds, params EventType[] eventTypes) => Call((x, acting) =>
        {
            var folders = folderIds.Select(f => x.Resolve(f, acting)).ToList();
            foreach (var f in folders) x.Require(acting, f.Box, EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            var subscription = new StreamingSubscription(this) { Id = Guid.NewGuid().ToString("N"), Watermark = x.Sequence.ToString() };
            x.Subscriptions[subscription.Id] = new InMemoryExchange.Subscription { Folders = folders, EventTypes = eventTypes };
            return subscription;
        });

        internal void Unsubscribe(StreamingSubscription subscription) => Call((x, acting) => x.Subscriptions.Remove(subscription.Id ?? "") ? true : throw SubscriptionNotFound());
        internal void CheckConnection() => Call((x, acting) => true);

        internal T BindItem<T>(ItemId id, PropertySet propertySet) where T : Item => Call((x, acting) => BindStored(x, id, propertySet, acting) as T
            ?? throw new ServiceLocalException($"The item type returned by the service isn't compatible with the requested item type ({typeof(T).Name})."));

        /// <summary>
        /// The item found by the occurrence id is returned as it is whenever its type is not
        /// Single, rather than a separate series master item as Exchange returns.
        /// </summary>
        internal Appointment BindRecurringMaster(ItemId occurrenceId, PropertySet propertySet) => Call((x, acting) =>
        {
            var stored = x.Find(occurrenceId, acting, EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            return (AppointmentType)stored.Values[AppointmentSchema.AppointmentType] == AppointmentType.Single ? throw ItemNotFound() : Materialize<Appointment>(x, stored, propertySet, acting);
        });

        internal void Reload(Item item, PropertySet propertySet) => Call((x, acting) =>
        {
            Reload(item, x.Find(item.Id), propertySet, x, acting);
            return true;
        });

        internal void SaveItem(Item item, FolderId parentFolderId, SendInvitationsMode mode) => Call((x, acting) =>
        {
            if (!item.IsNew) throw new ServiceLocalException("This operation can't be performed because this service object already has an ID. To update this service object, use the Update() method instead.");
            var (box, folder) = x.Resolve(parentFolderId ?? new FolderId(item.DefaultFolder), acting, EffectiveRights.CreateContents, ServiceError.ErrorCreateItemAccessDenied);
            var stored = x.Add(box, folder, item.GetType(), acting);
            Write(item, stored, mode != SendInvitationsMode.SendToNone);
            x.Changed(stored, ChangeType.Create, EventType.Created, null);
            Reload(item, stored, item.propertyBag.requestedPropertySet ?? AllProperties, x, acting);
            return true;
        });

        internal void UpdateItem(Item item) => Call((x, acting) =>
        {
            if (item.IsNew) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var stored = x.Find(item.Id, acting, EffectiveRights.Modify, ServiceError.ErrorAccessDenied);
            Write(item, stored, false);
            x.Changed(stored, ChangeType.Update, EventType.Modified, null);
            Reload(item, stored, item.propertyBag.requestedPropertySet ?? AllProperties, x, acting);
            return true;
        });

        internal void DeleteItem(ItemId id, DeleteMode mode) => Call((x, acting) =>
        {
            var stored = x.Find(id, acting, EffectiveRights.Delete, ServiceError.ErrorDeleteItemAccessDenied);
            x.Remove(stored);
            // Any mode other than HardDelete moves the item to Deleted Items here, SoftDelete
            // included; Exchange puts soft-deleted items in the Recoverable Items folder instead,
            // out of the user's view.
            if (mode == DeleteMode.HardDelete || stored.Folder == WellKnownFolderName.DeletedItems) { x.Changed(stored, ChangeType.Delete, EventType.Deleted, null); return true; }
            var moved = x.Copy(stored, stored.Box, WellKnownFolderName.DeletedItems);
            x.Changed(stored, ChangeType.Delete, EventType.Moved, null);
            x.Changed(moved, ChangeType.Create, EventType.Moved, new ItemId(stored.Id));
            return true;
        });

        internal Item CopyItem(ItemId id, FolderId destination, bool move) => Call((x, acting) =>
        {
            var stored = x.Find(id);
            var (box, folder) = x.Resolve(destination, acting);
            x.Require(acting, stored.Box, move ? EffectiveRights.Delete : EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            x.Require(acting, box, EffectiveRights.CreateContents, ServiceError.ErrorCreateItemAccessDenied);
            var copy = x.Copy(stored, box, folder);
            if (move) { x.Remove(stored); x.Changed(stored, ChangeType.Delete, EventType.Moved, null); }
            x.Changed(copy, ChangeType.Create, move ? EventType.Moved : EventType.Copied, new ItemId(stored.Id));
            return Materialize<Item>(x, copy, null, acting);
        });

        /// <summary>
        /// Only a Sent Items copy is written, with the prefix on the subject and the new body above
        /// the old one; no message is delivered to the recipients' mailboxes, unlike a real send.
        /// </summary>
        internal void SendCopy(Item item, string prefix, MessageBody body, IEnumerable<EmailAddress> recipients) => Call((x, acting) =>
        {
            var (box, folder) = x.Resolve(new FolderId(WellKnownFolderName.SentItems), acting);
            var sent = x.Add(box, folder, typeof(EmailMessage), acting);
            sent.Values[ItemSchema.Subject] = prefix + item.Subject;
            sent.Values[ItemSchema.Body] = new MessageBody(((string)body ?? "") + Environment.NewLine + ((string)item.Body ?? ""));
            sent.Values[ItemSchema.DisplayTo] = string.Join("; ", recipients.Where(r => r != null).Select(r => r.Name ?? r.Address));
            x.Changed(sent, ChangeType.Create, EventType.Created, null);
            return true;
        });

        internal Folder BindFolder(FolderId id) => Call((x, acting) =>
        {
            var (box, folder) = x.Resolve(id, acting);
            var rights = x.Rights(acting, box);
            if (rights == EffectiveRights.None) throw AccessDenied(ServiceError.ErrorAccessDenied);
            var result = folder == WellKnownFolderName.Calendar ? new CalendarFolder(this) : new Folder(this);
            result.propertyBag.Load(FolderSchema.Id, new FolderId(InMemoryExchange.FolderKey(box, folder)));
            result.propertyBag.Load(FolderSchema.DisplayName, folder.ToString());
            result.propertyBag.Load(FolderSchema.Permissions, new FolderPermissionCollection(folder == WellKnownFolderName.Calendar ? box.Permissions : box.Permissions.Where(p => p.PermissionLevel == FolderPermissionLevel.Owner)));
            result.propertyBag.Load(FolderSchema.EffectiveRights, rights);
            result.propertyBag.requestedPropertySet = AllProperties;
            return (Folder)result;
        });

        internal UserConfiguration BindUserConfiguration(string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            var configuration = new UserConfiguration(this) { Name = name, ParentFolderId = parentFolderId };
            LoadUserConfiguration(configuration, properties);
            return configuration;
        }

        internal void LoadUserConfiguration(UserConfiguration configuration, UserConfigurationProperties properties) => Call((x, acting) =>
        {
            var (box, stored, _) = x.Configuration(configuration.Name, configuration.ParentFolderId, acting, EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            if (stored == null) throw ItemNotFound();
            configuration.ItemId = stored.ItemId;
            configuration.Dictionary.Entries.Clear();
            if (properties.HasFlag(UserConfigurationProperties.Dictionary)) foreach (var kv in stored.Dictionary) configuration.Dictionary.Entries[kv.Key] = kv.Value;
            configuration.XmlData = properties.HasFlag(UserConfigurationProperties.XmlData) ? stored.XmlData : null;
            configuration.BinaryData = properties.HasFlag(UserConfigurationProperties.BinaryData) ? stored.BinaryData : null;
            configuration.isDirty = false;
            return true;
        });

        internal void SaveUserConfiguration(UserConfiguration configuration, string name, FolderId parentFolderId) => Call((x, acting) =>
        {
            var isNew = configuration.ItemId == null;
            var (box, stored, key) = x.Configuration(name, parentFolderId, acting, isNew ? EffectiveRights.CreateContents : EffectiveRights.Modify, isNew ? ServiceError.ErrorCreateItemAccessDenied : ServiceError.ErrorAccessDenied);
            if (!isNew && stored == null) throw ItemNotFound();
            stored = stored ?? (box.Configurations[key] = new InMemoryExchange.StoredConfiguration { ItemId = new ItemId(InMemoryExchange.NewId()) });
            stored.Dictionary = new Dictionary<object, object>(configuration.Dictionary.Entries);
            stored.XmlData = configuration.XmlData;
            stored.BinaryData = configuration.BinaryData;
            configuration.Name = name; configuration.ParentFolderId = parentFolderId; configuration.ItemId = stored.ItemId; configuration.isDirty = false;
            return true;
        });

        internal void DeleteUserConfiguration(UserConfiguration configuration) => Call((x, acting) =>
        {
            var (box, stored, key) = x.Configuration(configuration.Name, configuration.ParentFolderId, acting, EffectiveRights.Delete, ServiceError.ErrorAccessDenied);
            if (stored == null) throw ItemNotFound();
            box.Configurations.Remove(key);
            return true;
        });

        internal static ServiceResponseException Error(ServiceError error, string message, IDictionary<string, string> details = null) => new ServiceResponseException(new ServiceResponse(new SoapFaultDetails(error, message, details)));
        internal static ServiceResponseException NonExistentMailbox(string address) => Error(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it.", new Dictionary<string, string> { { "SmtpAddress", address } });
        internal static ServiceResponseException ItemNotFound() => Error(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
        internal static ServiceResponseException IdMalformed() => Error(ServiceError.ErrorInvalidIdMalformed, "Id is malformed.");
        internal static ServiceResponseException MissingEmailAddress() => Error(ServiceError.ErrorMissingEmailAddress, "When making a request as an account that does not have a mailbox, you must specify the mailbox primary SMTP address for any distinguished folder Ids.");
        internal static ServiceResponseException SubscriptionNotFound() => Error(ServiceError.ErrorSubscriptionNotFound, "The specified subscription was not found.");
        internal static ServiceResponseException AccessDenied(ServiceError error) => Error(error, "Access is denied. Check credentials and try again.");

        private T Call<T>(Func<InMemoryExchange, InMemoryExchange.Box, T> operation)
        {
            var exchange = EwsStandIn.Exchange;
            var principal = exchange.Authenticate(this, Url, Credentials);
            lock (exchange.Sync) return operation(exchange, exchange.Acting(principal, Credentials is OAuthCredentials, ImpersonatedUserId));
        }

        private Item BindStored(InMemoryExchange x, ItemId id, PropertySet propertySet, InMemoryExchange.Box acting)
        {
            var stored = x.Find(id, acting, EffectiveRights.Read, ServiceError.ErrorAccessDenied);
            // Any occurrence id fails here with the out-of-range error, even when its index lies
            // inside the series, whereas Exchange binds an occurrence whose index is in range.
            if (id is AppointmentOccurrenceId) throw Error(ServiceError.ErrorCalendarOccurrenceIndexIsOutOfRecurrenceRange, "Occurrence index is out of recurrence range.");
            return Materialize<Item>(x, stored, propertySet, acting);
        }

        private T Materialize<T>(InMemoryExchange x, InMemoryExchange.Stored stored, PropertySet propertySet, InMemoryExchange.Box acting, bool withExtended = false) where T : Item
        {
            var item = (Item)Activator.CreateInstance(stored.Kind, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { this }, null);
            Load(item, stored, propertySet ?? AllProperties, acting, x, withExtended);
            return (T)item;
        }

        private void Reload(Item item, InMemoryExchange.Stored stored, PropertySet propertySet, InMemoryExchange x, InMemoryExchange.Box acting)
        {
            item.propertyBag.values.Clear(); item.propertyBag.updated.Clear();
            Load(item, stored, propertySet, acting, x);
        }

        private void Load(Item item, InMemoryExchange.Stored stored, PropertySet propertySet, InMemoryExchange.Box acting, InMemoryExchange x, bool withExtended = false)
        {
            foreach (var kv in stored.Values.Where(kv => propertySet.Includes(kv.Key))) item.propertyBag.Load(kv.Key, InMemoryExchange.Clone(kv.Value is DateTime d ? FromUtc(d, TimeZone) : kv.Value));
            var extended = new ExtendedPropertyCollection();
            foreach (var e in stored.Extended.Where(e => withExtended || propertySet.Contains(e.PropertyDefinition))) extended.Items.Add(new ExtendedProperty(e.PropertyDefinition, e.Value));
            item.propertyBag.Load(ExtendedPropertiesKey, extended);
            if (propertySet.Includes(ItemSchema.EffectiveRights)) item.propertyBag.Load(ItemSchema.EffectiveRights, x.Rights(acting, stored.Box));
            item.propertyBag.requestedPropertySet = propertySet;
        }

        private void Write(Item item, InMemoryExchange.Stored stored, bool invitationsSent)
        {
            var bag = item.propertyBag;
            TimeZoneInfo Zone(PropertyDefinitionBase p) => bag.values.TryGetValue(p, out var z) && z != null ? (TimeZoneInfo)z : stored.Values.TryGetValue(p, out z) && z != null ? (TimeZoneInfo)z : null;
            foreach (var p in bag.updated.ToList())
            {
                var value = bag.values[p];
                if (p == ExtendedPropertiesKey) { stored.Extended = ((ExtendedPropertyCollection)value).Select(e => new ExtendedProperty(e.PropertyDefinition, e.Value)).ToList(); continue; }
                var zone = RequestedServerVersion == ExchangeVersion.Exchange2007_SP1 ? null : p == AppointmentSchema.Start ? Zone(AppointmentSchema.StartTimeZone) : p == AppointmentSchema.End ? Zone(AppointmentSchema.EndTimeZone) ?? Zone(AppointmentSchema.StartTimeZone) : null;
                stored.Values[p] = InMemoryExchange.Clone(value is DateTime d ? ToUtc(d, zone ?? TimeZone) : value);
            }
            InMemoryExchange.Complete(stored, TimeZone, invitationsSent);
        }

        internal static DateTime ToUtc(DateTime value, TimeZoneInfo zone) => value.Kind == DateTimeKind.Utc ? value : value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : TimeZoneInfo.ConvertTimeToUtc(value, zone);
        internal static DateTime FromUtc(DateTime utc, TimeZoneInfo zone) => zone.BaseUtcOffset == TimeSpan.Zero && !zone.SupportsDaylightSavingTime ? DateTime.SpecifyKind(utc, DateTimeKind.Utc)
            : zone.Equals(TimeZoneInfo.Local) ? DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime() : TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone);
    }
}
