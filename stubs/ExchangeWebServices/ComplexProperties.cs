// Stand-in for the EWS Managed API complex properties and their collections (EmailAddress, Attendee, FolderPermission, extended properties, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ComplexProperty { }

    public class EmailAddress : ComplexProperty
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) : this(null, smtpAddress) { }
        public EmailAddress(string name, string smtpAddress) : this(name, smtpAddress, "SMTP") { }
        public EmailAddress(string name, string address, string routingType) { Name = name; Address = address; RoutingType = routingType; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string RoutingType { get; set; }
        public MailboxType? MailboxType { get; set; }
        public ItemId Id { get; set; }
        public static implicit operator EmailAddress(string smtpAddress) => new EmailAddress(smtpAddress);
        public override string ToString() => string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
    }

    public class Attendee : EmailAddress
    {
        public Attendee() { }
        public Attendee(string smtpAddress) : base(smtpAddress) { }
        public Attendee(string name, string smtpAddress) : base(name, smtpAddress) { }
        public MeetingResponseType? ResponseType { get; internal set; }
    }

    public class ComplexPropertyCollection<TComplexProperty> : IEnumerable<TComplexProperty>, IChangeNotifying where TComplexProperty : ComplexProperty
    {
        internal readonly List<TComplexProperty> Items = new List<TComplexProperty>();
        internal ComplexPropertyCollection() { }
        Action IChangeNotifying.Changed { get; set; }
        public int Count => Items.Count;
        public TComplexProperty this[int index] => Items[index];
        internal void InternalAdd(TComplexProperty item) { Items.Add(item); ((IChangeNotifying)this).Changed?.Invoke(); }
        internal bool InternalRemove(TComplexProperty item) { var removed = Items.Remove(item); if (removed) ((IChangeNotifying)this).Changed?.Invoke(); return removed; }
        public IEnumerator<TComplexProperty> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class AttendeeCollection : ComplexPropertyCollection<Attendee>
    {
        internal AttendeeCollection() { }
        internal AttendeeCollection(IEnumerable<Attendee> attendees) { Items.AddRange(attendees.Select(a => new Attendee(a.Name, a.Address) { RoutingType = a.RoutingType, MailboxType = a.MailboxType, ResponseType = a.ResponseType })); }
        public void Add(Attendee attendee) => InternalAdd(attendee);
        public Attendee Add(string smtpAddress) { var a = new Attendee(smtpAddress); InternalAdd(a); return a; }
        public bool Remove(Attendee attendee) => InternalRemove(attendee);
    }

    public sealed class EmailAddressCollection : ComplexPropertyCollection<EmailAddress>
    {
        internal EmailAddressCollection() { }
        public void Add(EmailAddress emailAddress) => InternalAdd(emailAddress);
    }

    public sealed class FolderPermissionCollection : ComplexPropertyCollection<FolderPermission> { internal FolderPermissionCollection(IEnumerable<FolderPermission> items) { Items.AddRange(items); } }

    public sealed class ExtendedProperty : ComplexProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value) { PropertyDefinition = definition; Value = value; }
        public ExtendedPropertyDefinition PropertyDefinition { get; }
        public object Value { get; set; }
    }

    public sealed class ExtendedPropertyCollection : ComplexPropertyCollection<ExtendedProperty>
    {
        internal ExtendedPropertyCollection() { }
        internal ExtendedProperty Find(ExtendedPropertyDefinition d) => Items.FirstOrDefault(p => p.PropertyDefinition == d);
        internal void Set(ExtendedPropertyDefinition d, object value) { var p = Find(d); if (p == null) InternalAdd(new ExtendedProperty(d, value)); else { p.Value = value; ((IChangeNotifying)this).Changed?.Invoke(); } }
        internal bool Remove(ExtendedPropertyDefinition d) { var p = Find(d); return p != null && InternalRemove(p); }
    }

    public sealed class FolderPermission : ComplexProperty
    {
        public FolderPermission() { }
        public FolderPermission(string primarySmtpAddress, FolderPermissionLevel permissionLevel) { UserId = new UserId(primarySmtpAddress); PermissionLevel = permissionLevel; }
        public UserId UserId { get; set; }
        /// <summary>
        /// Setting this or any other right directly leaves PermissionLevel as it was here, unlike
        /// the EWS Managed API, which recomputes the level from the rights and reports Custom when
        /// no level fits.
        /// </summary>
        public bool CanCreateItems { get; set; }
        public bool CanCreateSubFolders { get; set; }
        public bool IsFolderVisible { get; set; }
        public PermissionScope DeleteItems { get; set; }
        public PermissionScope EditItems { get; set; }
        public FolderPermissionReadAccess ReadItems { get; set; }
        private FolderPermissionLevel _level;
        public FolderPermissionLevel PermissionLevel
        {
            get => _level;
            // Custom is accepted here and gives a visible folder with full read access but no
            // create, edit or delete rights, unlike the EWS Managed API, which throws when
            // PermissionLevel is set to Custom.
            set
            {
                _level = value;
                var edit = value == FolderPermissionLevel.Owner || value == FolderPermissionLevel.Editor || value == FolderPermissionLevel.PublishingEditor;
                var read = value != FolderPermissionLevel.None && value != FolderPermissionLevel.Contributor && value != FolderPermissionLevel.FreeBusyTimeOnly && value != FolderPermissionLevel.FreeBusyTimeAndSubjectAndLocation;
                CanCreateItems = edit || value == FolderPermissionLevel.Author || value == FolderPermissionLevel.PublishingAuthor || value == FolderPermissionLevel.NoneditingAuthor || value == FolderPermissionLevel.Contributor;
                CanCreateSubFolders = value == FolderPermissionLevel.Owner || value == FolderPermissionLevel.PublishingEditor || value == FolderPermissionLevel.PublishingAuthor;
                EditItems = edit ? PermissionScope.All : (CanCreateItems && read ? PermissionScope.Owned : PermissionScope.None);
                DeleteItems = edit ? PermissionScope.All : (CanCreateItems && read && value != FolderPermissionLevel.NoneditingAuthor ? PermissionScope.Owned : PermissionScope.None);
                ReadItems = read ? FolderPermissionReadAccess.FullDetails : value == FolderPermissionLevel.FreeBusyTimeOnly ? FolderPermissionReadAccess.TimeOnly
                    : value == FolderPermissionLevel.FreeBusyTimeAndSubjectAndLocation ? FolderPermissionReadAccess.TimeAndSubjectAndLocation : FolderPermissionReadAccess.None;
                IsFolderVisible = read;
            }
        }
    }

    public sealed class PersonaPostalAddress : ComplexProperty
    {
        private double? latitude, longitude, accuracy, altitude, altitudeAccuracy;
        /// <summary>
        /// Only locationUri stays readable: the address parts, source and formatted address are
        /// dropped and the coordinates are kept in private fields, unlike the EWS Managed API's
        /// class, which exposes each of them as a property.
        /// </summary>
        public PersonaPostalAddress(string street, string city, string state, string country, string postalCode, string postOfficeBox, LocationSource locationSource,
            string locationUri, string formattedAddress, double latitude, double longitude, double accuracy, double altitude, double altitudeAccuracy)
        {
            Uri = locationUri;
            this.latitude = latitude; this.longitude = longitude; this.accuracy = accuracy; this.altitude = altitude; this.altitudeAccuracy = altitudeAccuracy;
        }
        public string Uri { get; set; }
    }

    public sealed class EnhancedLocation : ComplexProperty
    {
        public EnhancedLocation(string displayName, string annotation, PersonaPostalAddress personaPostalAddress) { DisplayName = displayName; Annotation = annotation; PersonaPostalAddress = personaPostalAddress; }
        public string DisplayName { get; set; }
        public string Annotation { get; set; }
        public PersonaPostalAddress PersonaPostalAddress { get; set; }
    }

    public sealed class OccurrenceInfo : ComplexProperty
    {
        internal OccurrenceInfo(ItemId id, DateTime start, DateTime end, DateTime originalStart) { ItemId = id; Start = start; End = end; OriginalStart = originalStart; }
        public ItemId ItemId { get; }
        public DateTime Start { get; }
        public DateTime End { get; }
        public DateTime OriginalStart { get; }
    }

    public sealed class OccurrenceInfoCollection : ComplexPropertyCollection<OccurrenceInfo> { internal OccurrenceInfoCollection() { } }
    public sealed class DeletedOccurrenceInfoCollection : ComplexPropertyCollection<ComplexProperty> { internal DeletedOccurrenceInfoCollection() { } }

    public abstract class Recurrence : ComplexProperty
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumberOfOccurrences { get; set; }
        public bool HasEnd => EndDate.HasValue || NumberOfOccurrences.HasValue;
    }

    public sealed class MessageBody : ComplexProperty
    {
        public MessageBody() { }
        public MessageBody(string text) { Text = text; }
        public string Text { get; set; }
        public static implicit operator MessageBody(string textBody) => new MessageBody(textBody);
        public static implicit operator string(MessageBody messageBody) => messageBody?.Text;
        public override string ToString() => Text ?? "";
    }

    public sealed class TextBody : ComplexProperty { internal TextBody(string text) { Text = text; } public string Text { get; } public override string ToString() => Text ?? ""; }
    public sealed class UniqueBody : ComplexProperty { internal UniqueBody(string text) { Text = text; } public string Text { get; } public override string ToString() => Text ?? ""; }
    public sealed class NormalizedBody : ComplexProperty { internal NormalizedBody(string text) { Text = text; } public string Text { get; } public override string ToString() => Text ?? ""; }
    public class MimeContent : ComplexProperty { public MimeContent() { } public MimeContent(string characterSet, byte[] content) { CharacterSet = characterSet; Content = content; } public string CharacterSet { get; set; } public byte[] Content { get; set; } }
    public sealed class MimeContentUTF8 : MimeContent { public MimeContentUTF8() { } }
    public sealed class StringList : ComplexProperty, IEnumerable<string> { private readonly List<string> _items = new List<string>(); public StringList() { } public void Add(string s) => _items.Add(s); public IEnumerator<string> GetEnumerator() => _items.GetEnumerator(); IEnumerator IEnumerable.GetEnumerator() => GetEnumerator(); }
    /// <summary>
    /// No flag status or dates are kept here, unlike the EWS Managed API's Flag, which carries
    /// them.
    /// </summary>
    public sealed class Flag : ComplexProperty { public Flag() { } }
    public sealed class ArchiveTag : ComplexProperty { }
    public sealed class PolicyTag : ComplexProperty { }
    public sealed class AttachmentCollection : ComplexPropertyCollection<ComplexProperty> { internal AttachmentCollection() { } }
    public sealed class InternetMessageHeaderCollection : ComplexPropertyCollection<ComplexProperty> { internal InternetMessageHeaderCollection() { } }
    public sealed class EntityExtractionResult : ComplexProperty { internal EntityExtractionResult() { } }
    public sealed class OnlineMeetingSettings : ComplexProperty { internal OnlineMeetingSettings() { } }
    public sealed class HighlightTerm : ComplexProperty { internal HighlightTerm() { } }
    public sealed class Suggestion : ComplexProperty { internal Suggestion() { } }
    public sealed class WorkingHours : ComplexProperty { internal WorkingHours() { } }
    public sealed class CalendarEventDetails : ComplexProperty { internal CalendarEventDetails() { } }
    [Flags] public enum ResponseActions { None = 0, Accept = 1, TentativelyAccept = 2, Decline = 4, Reply = 8, ReplyAll = 16, Forward = 32, Cancel = 64, RemoveFromCalendar = 128 }

    public sealed class CalendarEvent : ComplexProperty
    {
        internal CalendarEvent(DateTime start, DateTime end, LegacyFreeBusyStatus status) { StartTime = start; EndTime = end; FreeBusyStatus = status; }
        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
        public LegacyFreeBusyStatus FreeBusyStatus { get; }
        /// <summary>
        /// Details has no setter and is always null here, unlike the EWS Managed API, which fills
        /// it when a detailed free/busy view is requested.
        /// </summary>
        public CalendarEventDetails Details { get; }
    }
}
