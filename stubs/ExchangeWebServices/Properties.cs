// Stand-in for the EWS Managed API property model (property definitions, schemas, PropertySet, the property bag of a service object).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        public virtual ExchangeVersion Version => ExchangeVersion.Exchange2007_SP1;
        internal abstract string Key { get; }
        public override string ToString() => Key;
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        private readonly ExchangeVersion _version;
        private readonly int _flags;
        internal PropertyDefinition(string name, ExchangeVersion version = ExchangeVersion.Exchange2007_SP1, int flags = 4 | 8 | 32) { Name = name; _version = version; _flags = flags; }
        public string Name { get; }
        public override ExchangeVersion Version => _version;
        internal override string Key => Name;
        internal bool HasFlag(int flag) => (_flags & flag) == flag;
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        /// <summary>
        /// No range check on the tag in this stub; the EWS Managed API throws
        /// ArgumentOutOfRangeException for a tag outside 0 to 65535.
        /// </summary>
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) { Tag = tag; MapiType = mapiType; }
        public ExtendedPropertyDefinition(Guid propertySetId, int id, MapiPropertyType mapiType) { PropertySetId = propertySetId; Id = id; MapiType = mapiType; }
        /// <summary>
        /// A null name is accepted here, whereas the EWS Managed API rejects it with
        /// ArgumentNullException.
        /// </summary>
        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType) { PropertySetId = propertySetId; Name = name; MapiType = mapiType; }
        public int? Tag { get; }
        public Guid? PropertySetId { get; }
        public int? Id { get; }
        public string Name { get; }
        public MapiPropertyType MapiType { get; }
        internal override string Key => $"{Tag}/{PropertySetId}/{Id}/{Name}/{MapiType}";
        public override bool Equals(object obj) => obj is ExtendedPropertyDefinition d && d.Key == Key;
        public override int GetHashCode() => Key.GetHashCode();
        public static bool operator ==(ExtendedPropertyDefinition a, ExtendedPropertyDefinition b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(ExtendedPropertyDefinition a, ExtendedPropertyDefinition b) => !(a == b);
    }

    public sealed class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        private readonly List<PropertyDefinitionBase> _properties = new List<PropertyDefinitionBase>();
        private bool isReadOnly;
        public static readonly PropertySet IdOnly = Fixed(BasePropertySet.IdOnly);
        public PropertySet(BasePropertySet basePropertySet) { BasePropertySet = basePropertySet; }
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties) : this(basePropertySet, (IEnumerable<PropertyDefinitionBase>)additionalProperties) { }
        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties) : this(basePropertySet) { AddRange(additionalProperties); }
        public PropertySet(IEnumerable<PropertyDefinitionBase> additionalProperties) : this(BasePropertySet.IdOnly, additionalProperties) { }
        private static PropertySet Fixed(BasePropertySet b) { var set = new PropertySet(b); set.isReadOnly = true; return set; }
        /// <summary>
        /// The setter skips the read-only check, so even the shared IdOnly set can have its base
        /// changed here; in the EWS Managed API, setting it on a read-only set throws
        /// ServiceLocalException.
        /// </summary>
        public BasePropertySet BasePropertySet { get; set; }
        public bool Contains(PropertyDefinitionBase property) => _properties.Contains(property);
        /// <summary>
        /// A null property is added here; the EWS Managed API rejects it with
        /// ArgumentNullException.
        /// </summary>
        public void Add(PropertyDefinitionBase property) { ThrowIfReadOnly(); if (!_properties.Contains(property)) _properties.Add(property); }
        public void AddRange(IEnumerable<PropertyDefinitionBase> properties) { foreach (var p in properties) Add(p); }
        private void ThrowIfReadOnly() { if (isReadOnly) throw new ServiceLocalException("This PropertySet is read-only and can't be modified."); }
        internal bool Includes(PropertyDefinitionBase p) => p == ItemSchema.Id || _properties.Contains(p) || (BasePropertySet == BasePropertySet.FirstClassProperties && p is PropertyDefinition d && !d.HasFlag(64));
        public IEnumerator<PropertyDefinitionBase> GetEnumerator() => _properties.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ServiceObjectSchema
    {
        internal ServiceObjectSchema() { }
    }

    public class ItemSchema : ServiceObjectSchema
    {
        internal ItemSchema() { }
        internal static PropertyDefinition D(string name, ExchangeVersion v = ExchangeVersion.Exchange2007_SP1, int flags = 4 | 8 | 32) => new PropertyDefinition(name, v, flags);
        public static readonly PropertyDefinition Id = D("Id"), ParentFolderId = D("ParentFolderId"), Subject = D("Subject"), Body = D("Body"), Sensitivity = D("Sensitivity"),
            DisplayTo = D("DisplayTo"), DisplayCc = D("DisplayCc"), Categories = D("Categories"), Importance = D("Importance"), ItemClass = D("ItemClass"),
            DateTimeCreated = D("DateTimeCreated"), DateTimeReceived = D("DateTimeReceived"), DateTimeSent = D("DateTimeSent"), LastModifiedTime = D("LastModifiedTime"),
            LastModifiedName = D("LastModifiedName"), Culture = D("Culture"), InReplyTo = D("InReplyTo"), IsReminderSet = D("ReminderIsSet"), ReminderDueBy = D("ReminderDueBy"),
            ReminderMinutesBeforeStart = D("ReminderMinutesBeforeStart"), Size = D("Size"), HasAttachments = D("HasAttachments"), Attachments = D("Attachments"),
            IsAssociated = D("IsAssociated"), IsDraft = D("IsDraft"), IsFromMe = D("IsFromMe"), IsResend = D("IsResend"), IsSubmitted = D("IsSubmitted"), IsUnmodified = D("IsUnmodified"),
            ConversationId = D("ConversationId"), EffectiveRights = D("EffectiveRights"), MimeContent = D("MimeContent", flags: 4 | 8 | 64), MimeContentUTF8 = D("MimeContentUTF8", ExchangeVersion.Exchange2013_SP1, 4 | 8 | 64),
            InternetMessageHeaders = D("InternetMessageHeaders"), Flag = D("Flag", ExchangeVersion.Exchange2013), IconIndex = D("IconIndex", ExchangeVersion.Exchange2013),
            ArchiveTag = D("ArchiveTag", ExchangeVersion.Exchange2013), PolicyTag = D("PolicyTag", ExchangeVersion.Exchange2013), RetentionDate = D("RetentionDate", ExchangeVersion.Exchange2013),
            Preview = D("Preview", ExchangeVersion.Exchange2013), InstanceKey = D("InstanceKey", ExchangeVersion.Exchange2013), StoreEntryId = D("StoreEntryId", ExchangeVersion.Exchange2010_SP2),
            TextBody = D("TextBody", ExchangeVersion.Exchange2013, 64), UniqueBody = D("UniqueBody", ExchangeVersion.Exchange2010, 64), NormalizedBody = D("NormalizedBody", ExchangeVersion.Exchange2013, 64),
            EntityExtractionResult = D("EntityExtractionResult", ExchangeVersion.Exchange2013, 64), AllowedResponseActions = D("ResponseObjects"),
            WebClientReadFormQueryString = D("WebClientReadFormQueryString", ExchangeVersion.Exchange2010), WebClientEditFormQueryString = D("WebClientEditFormQueryString", ExchangeVersion.Exchange2010);
    }

    public class AppointmentSchema : ItemSchema
    {
        internal AppointmentSchema() { }
        public static readonly PropertyDefinition Start = D("Start"), End = D("End"), OriginalStart = D("OriginalStart"), IsAllDayEvent = D("IsAllDayEvent"),
            LegacyFreeBusyStatus = D("LegacyFreeBusyStatus"), Location = D("Location"), When = D("When"), IsMeeting = D("IsMeeting"), IsCancelled = D("IsCancelled"),
            IsRecurring = D("IsRecurring"), MeetingRequestWasSent = D("MeetingRequestWasSent"), IsResponseRequested = D("IsResponseRequested"), AppointmentType = D("CalendarItemType"),
            MyResponseType = D("MyResponseType"), Organizer = D("Organizer"), RequiredAttendees = D("RequiredAttendees"), OptionalAttendees = D("OptionalAttendees"), Resources = D("Resources"),
            ConflictingMeetingCount = D("ConflictingMeetingCount", flags: 32 | 64), AdjacentMeetingCount = D("AdjacentMeetingCount", flags: 32 | 64), ConflictingMeetings = D("ConflictingMeetings", flags: 64),
            AdjacentMeetings = D("AdjacentMeetings", flags: 64), Duration = D("Duration"), TimeZone = D("TimeZone"), AppointmentReplyTime = D("AppointmentReplyTime"),
            AppointmentSequenceNumber = D("AppointmentSequenceNumber"), AppointmentState = D("AppointmentState"), Recurrence = D("Recurrence"), FirstOccurrence = D("FirstOccurrence"),
            LastOccurrence = D("LastOccurrence"), ModifiedOccurrences = D("ModifiedOccurrences"), DeletedOccurrences = D("DeletedOccurrences"), StartTimeZone = D("StartTimeZone", ExchangeVersion.Exchange2010),
            EndTimeZone = D("EndTimeZone", ExchangeVersion.Exchange2010), ConferenceType = D("ConferenceType"), AllowNewTimeProposal = D("AllowNewTimeProposal"), IsOnlineMeeting = D("IsOnlineMeeting"),
            MeetingWorkspaceUrl = D("MeetingWorkspaceUrl"), NetShowUrl = D("NetShowUrl"), ICalUid = D("UID"), ICalRecurrenceId = D("RecurrenceId", ExchangeVersion.Exchange2010),
            ICalDateTimeStamp = D("DateTimeStamp", ExchangeVersion.Exchange2010), EnhancedLocation = D("EnhancedLocation", ExchangeVersion.Exchange2013_SP1),
            JoinOnlineMeetingUrl = D("JoinOnlineMeetingUrl", ExchangeVersion.Exchange2013), OnlineMeetingSettings = D("OnlineMeetingSettings", ExchangeVersion.Exchange2013);
    }

    public class FolderSchema : ServiceObjectSchema
    {
        internal FolderSchema() { }
        public static readonly PropertyDefinition Id = ItemSchema.D("FolderId"), DisplayName = ItemSchema.D("DisplayName"), Permissions = ItemSchema.D("PermissionSet", ExchangeVersion.Exchange2007_SP1, 4 | 8 | 64),
            EffectiveRights = ItemSchema.D("EffectiveRights");
    }

    // The bag of loaded, requested and updated property values of a service object (reached by reflection from 002).
    internal sealed class PropertyBag
    {
        internal readonly Dictionary<PropertyDefinitionBase, object> values = new Dictionary<PropertyDefinitionBase, object>();
        internal readonly HashSet<PropertyDefinitionBase> updated = new HashSet<PropertyDefinitionBase>();
        internal PropertySet requestedPropertySet;
        internal bool IsPropertyLoaded(PropertyDefinitionBase property) => values.ContainsKey(property);
        internal bool IsRequestedProperty(PropertyDefinitionBase property) => requestedPropertySet != null && requestedPropertySet.Includes(property);
        internal bool IsPropertyUpdated(PropertyDefinitionBase property) => updated.Contains(property);
        internal void Set(PropertyDefinitionBase property, object value) { values[property] = value; updated.Add(property); Watch(property, value); }
        internal void Load(PropertyDefinitionBase property, object value) { values[property] = value; Watch(property, value); }
        private void Watch(PropertyDefinitionBase property, object value) { if (value is IChangeNotifying c) c.Changed = () => updated.Add(property); }
    }

    internal interface IChangeNotifying { Action Changed { get; set; } }
}
