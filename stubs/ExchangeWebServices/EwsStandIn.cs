// Stand-in for the Exchange server behind EWS: a process-wide in-memory Exchange whose mailboxes (users, rooms, room lists) come from a data file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices
{
    // The mailbox data file is named by the appSettings key "EwsStandIn.MailboxFile" or the environment variable EWS_STANDIN_MAILBOX_FILE (relative paths: from the application folder or its bin); default ews-mailboxes.xml.
    public static class EwsStandIn
    {
        /// <summary>
        /// Mailboxes are read once per process, and items, subscriptions and configurations live
        /// only in this process's memory and are lost when it ends, unlike Exchange, which keeps
        /// them in the mailbox database.
        /// </summary>
        private static readonly Lazy<InMemoryExchange> _exchange = new Lazy<InMemoryExchange>(() => InMemoryExchange.Load(MailboxFile()));
        internal static InMemoryExchange Exchange => _exchange.Value;

        private static string MailboxFile()
        {
            var path = ConfigurationManager.AppSettings["EwsStandIn.MailboxFile"] ?? Environment.GetEnvironmentVariable("EWS_STANDIN_MAILBOX_FILE") ?? "ews-mailboxes.xml";
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            return new[] { path, Path.Combine(baseDirectory, path), Path.Combine(baseDirectory, "bin", path), Path.Combine(Path.GetDirectoryName(typeof(EwsStandIn).Assembly.Location), path) }.FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("The EWS stand-in's mailbox data file was not found.", path);
        }
    }

    internal sealed class InMemoryExchange
    {
        internal sealed class Box
        {
            public string Address, Name, Kind, Password;
            public bool Impersonation;
            public readonly List<Box> Members = new List<Box>();
            public readonly List<FolderPermission> Permissions = new List<FolderPermission>();
            public readonly List<LogEntry> Log = new List<LogEntry>();
            public readonly Dictionary<string, StoredConfiguration> Configurations = new Dictionary<string, StoredConfiguration>(StringComparer.OrdinalIgnoreCase);
            public EmailAddress ToEmailAddress() => new EmailAddress(Name, Address, "SMTP") { MailboxType = Kind == "roomList" ? MailboxType.PublicGroup : MailboxType.Mailbox };
        }
        internal sealed class Stored { public string Id; public Box Box; public WellKnownFolderName Folder; public Type Kind; public Dictionary<PropertyDefinitionBase, object> Values = new Dictionary<PropertyDefinitionBase, object>(); public List<ExtendedProperty> Extended = new List<ExtendedProperty>(); }
        internal sealed class StoredConfiguration { public ItemId ItemId; public Dictionary<object, object> Dictionary = new Dictionary<object, object>(); public byte[] XmlData, BinaryData; }
        internal sealed class LogEntry { public long Seq; public string Id; public WellKnownFolderName Folder; public ChangeType Type; }
        internal sealed class Subscription { public List<(Box Box, WellKnownFolderName Folder)> Folders; public EventType[] EventTypes; }

        internal readonly object Sync = new object();
        internal readonly Dictionary<string, Box> Boxes = new Dictionary<string, Box>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Stored> Items = new Dictionary<string, Stored>();
        internal readonly Dictionary<string, Subscription> Subscriptions = new Dictionary<string, Subscription>();
        private readonly List<StreamingSubscriptionConnection> _connections = new List<StreamingSubscriptionConnection>();
        private Uri _url;
        private Version _version = new Version(15, 0, 1497, 2);
        internal long Sequence { get; private set; }

        internal static InMemoryExchange Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var exchange = new InMemoryExchange();
            if (root.Attribute("url") != null) exchange._url = new Uri((string)root.Attribute("url"));
            if (root.Attribute("version") != null) exchange._version = new Version((string)root.Attribute("version"));
            foreach (var e in root.Descendants().Where(e => e.Name != "permission"))
            {
                var box = new Box { Address = (string)e.Attribute("address"), Name = (string)e.Attribute("name"), Kind = e.Name.LocalName, Password = (string)e.Attribute("password"), Impersonation = (bool?)e.Attribute("impersonation") ?? false };
                exchange.Boxes[box.Address] = box;
                box.Permissions.Add(new FolderPermission(box.Address, FolderPermissionLevel.Owner) { UserId = new UserId(box.Address) { DisplayName = box.Name } });
                foreach (var p in e.Elements("permission"))
                {
                    var user = (string)p.Attribute("user");
                    var level = (FolderPermissionLevel)Enum.Parse(typeof(FolderPermissionLevel), (string)p.Attribute("level"));
                    box.Permissions.Add(new FolderPermission(null, level) { UserId = user == "Default" || user == "Anonymous" ? new UserId { DisplayName = user } : new UserId(user) });
                }
                if (!box.Permissions.Any(p => p.UserId.DisplayName == "Default")) box.Permissions.Add(new FolderPermission(null, FolderPermissionLevel.FreeBusyTimeOnly) { UserId = new UserId { DisplayName = "Default" } });
                if (e.Parent != root) exchange.Boxes[(string)e.Parent.Attribute("address")].Members.Add(box);
            }
            return exchange;
        }

        internal Box Authenticate(ExchangeServiceBase service, Uri url, ExchangeCredentials credentials)
        {
            if (url == null) throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            if (_url != null && !string.Equals(url.AbsoluteUri.TrimEnd('/'), _url.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)) throw HttpError(url, HttpStatusCode.NotFound, "(404) Not Found");
            Box principal = null;
            // Any OAuthCredentials pass without their token being read, unlike Exchange, which
            // validates the bearer token; principal then stays null, and Rights grants every right
            // to a null acting mailbox.
            var valid = credentials is OAuthCredentials;
            if (!valid && (credentials as WebCredentials)?.Credentials?.GetCredential(url, "Basic") is NetworkCredential nc && !string.IsNullOrEmpty(nc.UserName))
            {
                var user = nc.UserName.Substring(nc.UserName.IndexOf('\\') + 1);
                lock (Sync) principal = Boxes.Values.FirstOrDefault(b => b.Kind == "user" && (string.Equals(b.Address, user, StringComparison.OrdinalIgnoreCase) || string.Equals(b.Address.Split('@')[0], user, StringComparison.OrdinalIgnoreCase)));
                valid = principal != null && principal.Password == nc.Password;
            }
            if (!valid) throw HttpError(url, HttpStatusCode.Unauthorized, "(401) Unauthorized");
            service.ServerInfo = new ExchangeServerInfo(_version);
            return principal;
        }

        private static ServiceRequestException HttpError(Uri url, HttpStatusCode status, string text)
        {
            var message = "The request failed. The remote server returned an error: " + text + ".";
            var response = (HttpResponse)FormatterServices.GetUninitializedObject(typeof(HttpResponse));
            response.Status = status; response.Uri = url;
            return new ServiceRequestException(message, new WebException("The remote server returned an error: " + text + ".", null, WebExceptionStatus.ProtocolError, response));
        }

        // The HTTP error response the EWS client would have received (created without running HttpWebResponse's constructors).
        private sealed class HttpResponse : HttpWebResponse
        {
#pragma warning disable 618
            private HttpResponse(SerializationInfo info, StreamingContext context) : base(info, context) { }
#pragma warning restore 618
            internal HttpStatusCode Status; internal Uri Uri;
            public override HttpStatusCode StatusCode => Status;
            public override string StatusDescription => Status.ToString();
            public override Uri ResponseUri => Uri;
            public override WebHeaderCollection Headers => new WebHeaderCollection();
        }

        internal Box Acting(Box principal, bool application, ImpersonatedUserId impersonated)
        {
            if (impersonated == null) return principal;
            if (!application && !principal.Impersonation) throw ExchangeService.Error(ServiceError.ErrorImpersonateUserDenied, "The account does not have permission to impersonate the requested user.");
            return Boxes.TryGetValue(impersonated.Id ?? "", out var box) ? box : throw ExchangeService.NonExistentMailbox(impersonated.Id);
        }

        internal (Box Box, WellKnownFolderName Folder) Resolve(FolderId id, Box acting)
        {
            if (id.UniqueId != null)
            {
                var parts = DecodeFolderKey(id.UniqueId);
                return Boxes.TryGetValue(parts[1], out var b) && Enum.TryParse(parts[0], out WellKnownFolderName f) ? (b, f) : throw ExchangeService.Error(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store.");
            }
            if (id.Mailbox?.Address != null) return Boxes.TryGetValue(id.Mailbox.Address, out var box) ? (box, id.FolderName.Value) : throw ExchangeService.NonExistentMailbox(id.Mailbox.Address);
            return acting != null ? (acting, id.FolderName.Value) : throw ExchangeService.MissingEmailAddress();
        }

        internal (Box Box, WellKnownFolderName Folder) Resolve(FolderId id, Box acting, EffectiveRights right, ServiceError error)
        {
            var resolved = Resolve(id, acting);
            Require(acting, resolved.Box, right, error);
            return resolved;
        }

        internal EffectiveRights Rights(Box acting, Box target)
        {
            const EffectiveRights all = EffectiveRights.CreateAssociated | EffectiveRights.CreateContents | EffectiveRights.CreateHierarchy | EffectiveRights.Delete | EffectiveRights.Modify | EffectiveRights.Read | EffectiveRights.ViewPrivateItems;
            if (acting == null || acting == target) return all;
            // Rights come from one permission list per mailbox, using the acting user's entry or
            // else Default, whatever folder is asked for, whereas Exchange keeps a separate
            // permission set on each folder.
            var p = target.Permissions.FirstOrDefault(x => string.Equals(x.UserId.PrimarySmtpAddress, acting.Address, StringComparison.OrdinalIgnoreCase)) ?? target.Permissions.First(x => x.UserId.DisplayName == "Default");
            if (p.PermissionLevel == FolderPermissionLevel.Owner) return all;
            return (p.ReadItems != FolderPermissionReadAccess.None ? EffectiveRights.Read : 0) | (p.CanCreateItems ? EffectiveRights.CreateContents : 0) | (p.CanCreateSubFolders ? EffectiveRights.CreateHierarchy : 0)
                | (p.EditItems != PermissionScope.None ? EffectiveRights.Modify : 0) | (p.DeleteItems != PermissionScope.None ? EffectiveRights.Delete : 0);
        }

        internal void Require(Box acting, Box target, EffectiveRights right, ServiceError error)
        {
            if (!Rights(acting, target).HasFlag(right)) throw error == ServiceError.ErrorCreateItemAccessDenied ? ExchangeService.Error(error, "The user account does not have the right to create items.") : ExchangeService.AccessDenied(error);
        }

        internal IEnumerable<Stored> ItemsIn(Box box, WellKnownFolderName folder) => Items.Values.Where(s => s.Box == box && s.Folder == folder);
        internal Stored Find(ItemId id) => id != null && Items.TryGetValue(id.UniqueId ?? "", out var s) ? s : throw ExchangeService.ItemNotFound();

        internal Stored Find(ItemId id, Box acting, EffectiveRights right, ServiceError error)
        {
            var stored = Find(id);
            Require(acting, stored.Box, right, error);
            return stored;
        }

        internal Stored Add(Box box, WellKnownFolderName folder, Type kind, Box acting)
        {
            var s = new Stored { Id = NewId(), Box = box, Folder = folder, Kind = kind };
            var now = DateTime.UtcNow;
            s.Values[ItemSchema.DateTimeCreated] = now; s.Values[ItemSchema.DateTimeReceived] = now; s.Values[ItemSchema.DateTimeSent] = now;
            s.Values[ItemSchema.ItemClass] = kind == typeof(Appointment) ? "IPM.Appointment" : kind == typeof(Contact) ? "IPM.Contact" : "IPM.Note";
            s.Values[ItemSchema.Sensitivity] = Sensitivity.Normal; s.Values[ItemSchema.Importance] = Importance.Normal;
            if (kind == typeof(Appointment)) { s.Values[AppointmentSchema.Organizer] = box.ToEmailAddress(); s.Values[AppointmentSchema.ICalUid] = Guid.NewGuid().ToString("N").ToUpperInvariant(); s.Values[AppointmentSchema.LegacyFreeBusyStatus] = LegacyFreeBusyStatus.Busy; s.Values[AppointmentSchema.AppointmentSequenceNumber] = -1; }
            s.Values[ItemSchema.LastModifiedName] = acting?.Name;
            Items[s.Id] = s;
            return s;
        }

        internal Stored Copy(Stored source, Box box, WellKnownFolderName folder)
        {
            var s = new Stored { Id = NewId(), Box = box, Folder = folder, Kind = source.Kind, Values = source.Values.ToDictionary(kv => kv.Key, kv => Clone(kv.Value)), Extended = source.Extended.Select(e => new ExtendedProperty(e.PropertyDefinition, e.Value)).ToList() };
            Items[s.Id] = s;
            Complete(s, TimeZoneInfo.Utc, false);
            return s;
        }

        internal void Remove(Stored s) => Items.Remove(s.Id);

        internal static void Complete(Stored s, TimeZoneInfo zone, bool invitationsSent)
        {
            var v = s.Values;
            v[ItemSchema.Id] = new ItemId(s.Id);
            v[ItemSchema.ParentFolderId] = new FolderId(FolderKey(s.Box, s.Folder));
            v[ItemSchema.LastModifiedTime] = DateTime.UtcNow;
            string Names(PropertyDefinition p) => v.TryGetValue(p, out var c) && c != null ? string.Join("; ", ((AttendeeCollection)c).Select(a => a.Name ?? a.Address)) : "";
            v[ItemSchema.DisplayTo] = Names(AppointmentSchema.RequiredAttendees);
            v[ItemSchema.DisplayCc] = Names(AppointmentSchema.OptionalAttendees);
            // Size is estimated as two bytes per character of the item's string values plus 256,
            // not the stored size that Exchange reports.
            v[ItemSchema.Size] = v.Values.OfType<string>().Sum(x => x.Length * 2) + 256;
            if (s.Kind != typeof(Appointment)) return;
            if (!v.ContainsKey(AppointmentSchema.Start)) v[AppointmentSchema.Start] = DateTime.UtcNow;
            if (!v.ContainsKey(AppointmentSchema.End)) v[AppointmentSchema.End] = v[AppointmentSchema.Start];
            if (!v.TryGetValue(AppointmentSchema.StartTimeZone, out var startZone) || startZone == null) v[AppointmentSchema.StartTimeZone] = startZone = zone;
            if (!v.TryGetValue(AppointmentSchema.EndTimeZone, out var endZone) || endZone == null) v[AppointmentSchema.EndTimeZone] = startZone;
            DateTime start = (DateTime)v[AppointmentSchema.Start], end = (DateTime)v[AppointmentSchema.End];
            var attendees = new[] { AppointmentSchema.RequiredAttendees, AppointmentSchema.OptionalAttendees, AppointmentSchema.Resources }.Sum(p => v.TryGetValue(p, out var c) && c != null ? ((AttendeeCollection)c).Count : 0);
            var cancelled = v.TryGetValue(AppointmentSchema.IsCancelled, out var c2) && (bool)c2;
            v[AppointmentSchema.Duration] = end - start;
            v[AppointmentSchema.IsMeeting] = attendees > 0;
            v[AppointmentSchema.IsCancelled] = cancelled;
            v[AppointmentSchema.AppointmentState] = (attendees > 0 ? 1 : 0) | (cancelled ? 4 : 0);
            v[AppointmentSchema.MeetingRequestWasSent] = invitationsSent && attendees > 0 || (v.TryGetValue(AppointmentSchema.MeetingRequestWasSent, out var sent) && (bool)sent);
            v[AppointmentSchema.IsRecurring] = v.TryGetValue(AppointmentSchema.Recurrence, out var r) && r != null;
            v[AppointmentSchema.AppointmentType] = r != null ? AppointmentType.RecurringMaster : AppointmentType.Single;
            if (!v.ContainsKey(AppointmentSchema.MyResponseType)) v[AppointmentSchema.MyResponseType] = MeetingResponseType.Organizer;
            v[AppointmentSchema.AppointmentSequenceNumber] = (int)v[AppointmentSchema.AppointmentSequenceNumber] + 1;
            v[AppointmentSchema.TimeZone] = ((TimeZoneInfo)startZone).Id;
            v[AppointmentSchema.When] = $"{TimeZoneInfo.ConvertTimeFromUtc(start, (TimeZoneInfo)startZone):f}-{TimeZoneInfo.ConvertTimeFromUtc(end, (TimeZoneInfo)startZone):t}";
        }

        internal void Changed(Stored s, ChangeType change, EventType eventType, ItemId oldId)
        {
            s.Box.Log.Add(new LogEntry { Seq = ++Sequence, Id = s.Id, Folder = s.Folder, Type = change });
            var events = new List<NotificationEvent> { new ItemEvent(eventType, DateTime.UtcNow, new ItemId(s.Id), oldId) { ParentFolderId = new FolderId(FolderKey(s.Box, s.Folder)) } };
            foreach (var sub in Subscriptions.Where(kv => kv.Value.Folders.Any(f => f.Box == s.Box && f.Folder == s.Folder) && kv.Value.EventTypes.Contains(eventType)).ToList())
                foreach (var connection in _connections.ToList()) connection.Deliver(sub.Key, events);
        }

        internal void Connect(StreamingSubscriptionConnection c) { lock (Sync) _connections.Add(c); }
        internal void Disconnect(StreamingSubscriptionConnection c) { lock (Sync) _connections.Remove(c); }
        internal bool HasSubscription(string id) { lock (Sync) return id != null && Subscriptions.ContainsKey(id); }

        internal (Box Box, StoredConfiguration Configuration, string Key) Configuration(string name, FolderId folderId, Box acting, EffectiveRights right, ServiceError error)
        {
            var (box, folder) = Resolve(folderId, acting, right, error);
            var key = ConfigurationKey(folder, name);
            return (box, box.Configurations.TryGetValue(key, out var c) ? c : null, key);
        }

        internal object UserSetting(Box box, UserSettingName name)
        {
            switch (name)
            {
                case UserSettingName.UserDisplayName: return box.Name;
                case UserSettingName.UserDN: return "/o=StandIn/ou=Exchange Administrative Group/cn=Recipients/cn=" + box.Address.Split('@')[0];
                case UserSettingName.InternalEwsUrl: case UserSettingName.ExternalEwsUrl: return _url?.AbsoluteUri;
                case UserSettingName.CasVersion: return _version.ToString();
                case UserSettingName.EwsSupportedSchemas: return string.Join(", ", Enum.GetNames(typeof(ExchangeVersion)));
                case UserSettingName.CasEmailAddress: return box.Address;
                default: return null;
            }
        }

        internal static object Clone(object value) => value is AttendeeCollection a ? new AttendeeCollection(a) : value is EmailAddress e && !(value is Attendee) ? new EmailAddress(e.Name, e.Address, e.RoutingType) { MailboxType = e.MailboxType, Id = e.Id } : value;
        /// <summary>
        /// Item ids carry no mailbox here and are looked up in one process-wide table, unlike
        /// Exchange ids, which also encode the mailbox they belong to.
        /// </summary>
        internal static string NewId() => EncodeId(Guid.NewGuid().ToByteArray(), IdFormat.EwsId);
        internal static string ConfigurationKey(WellKnownFolderName folder, string name) => folder + "/" + name;
        /// <summary>
        /// A folder id is the base64 of the folder name, a bar and the mailbox address, so a caller
        /// can build one without asking the server, unlike Exchange's opaque folder ids.
        /// </summary>
        internal static string FolderKey(Box box, WellKnownFolderName folder) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(folder + "|" + box.Address));
        private static string[] DecodeFolderKey(string key) { try { var parts = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(key)).Split('|'); if (parts.Length == 2) return parts; } catch (FormatException) { } throw ExchangeService.IdMalformed(); }

        // An item's entry id is its 16 bytes; the EWS id adds a 2-byte marker and is base64, the hex entry id is upper-case hex.
        internal static string EncodeId(byte[] entryId, IdFormat format) => format == IdFormat.HexEntryId ? BitConverter.ToString(entryId).Replace("-", "") : Convert.ToBase64String(format == IdFormat.EntryId ? entryId : new byte[] { 0x52, 0x4D }.Concat(entryId).ToArray());
        internal static byte[] DecodeId(string id, IdFormat format)
        {
            try
            {
                if (format == IdFormat.HexEntryId) return Enumerable.Range(0, id.Length / 2).Select(i => Convert.ToByte(id.Substring(i * 2, 2), 16)).ToArray();
                var bytes = Convert.FromBase64String(id);
                return format == IdFormat.EntryId ? bytes : bytes.Length > 2 && bytes[0] == 0x52 && bytes[1] == 0x4D ? bytes.Skip(2).ToArray() : throw new FormatException();
            }
            catch (FormatException) { throw ExchangeService.IdMalformed(); }
        }
    }
}
