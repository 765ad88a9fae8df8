// Stand-in for the EWS Managed API identifiers (ServiceId, ItemId, FolderId, Mailbox, AlternateId, ImpersonatedUserId, UserId).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// This stub keeps only a unique id on every identifier. The EWS Managed API's ServiceId also
    /// carries a ChangeKey, and this stub has none.
    /// </summary>
    public abstract class ServiceId
    {
        internal ServiceId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; internal set; }
        public override bool Equals(object obj) => obj is ServiceId other && other.GetType() == GetType() && string.Equals(ToString(), other.ToString());
        public override int GetHashCode() => (ToString() ?? "").GetHashCode();
        public override string ToString() => UniqueId;
    }

    public class ItemId : ServiceId { public ItemId(string uniqueId) : base(uniqueId) { } }

    public class AppointmentOccurrenceId : ItemId
    {
        public AppointmentOccurrenceId(string recurringMasterUniqueId, int occurrenceIndex) : base(recurringMasterUniqueId) { OccurrenceIndex = occurrenceIndex; }
        public int OccurrenceIndex { get; set; }
        public override string ToString() => UniqueId + "#" + OccurrenceIndex;
    }

    public class FolderId : ServiceId
    {
        public FolderId(string uniqueId) : base(uniqueId) { }
        public FolderId(WellKnownFolderName folderName) : base(null) { FolderName = folderName; }
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) : this(folderName) { Mailbox = mailbox; }
        public WellKnownFolderName? FolderName { get; }
        public Mailbox Mailbox { get; }
        public override string ToString() => UniqueId ?? (FolderName + (Mailbox == null ? "" : " (" + Mailbox + ")"));
    }

    public class Mailbox
    {
        public Mailbox() { }
        public Mailbox(string smtpAddress) { Address = smtpAddress; }
        public string Address { get; set; }
        public static implicit operator Mailbox(string smtpAddress) => new Mailbox(smtpAddress);
        public override bool Equals(object obj) => obj is Mailbox m && string.Equals(m.Address, Address, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => (Address ?? "").ToLowerInvariant().GetHashCode();
        public override string ToString() => Address;
    }

    public abstract class AlternateIdBase { }

    public class AlternateId : AlternateIdBase
    {
        public AlternateId(IdFormat format, string id, string mailbox) { Format = format; UniqueId = id; Mailbox = mailbox; }
        public IdFormat Format { get; set; }
        public string UniqueId { get; set; }
        public string Mailbox { get; set; }
    }

    public class ConversationId : ServiceId { internal ConversationId(string id) : base(id) { } }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id) { IdType = idType; Id = id; }
        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }
    }

    public class UserId
    {
        public UserId() { }
        public UserId(string primarySmtpAddress) { PrimarySmtpAddress = primarySmtpAddress; }
        public string PrimarySmtpAddress { get; set; }
        public string DisplayName { get; set; }
    }
}
