/*
 * Defines the overridable item surface that item wrappers implement: many virtual properties and
 * operations, each throwing NotImplementedException until a subclass overrides it. The static Bind
 * helpers pass the call to the service's protected internal Bind overloads, so the
 * ExchangeBaseService subclass decides which concrete ItemBase is returned. EmailMessageBase,
 * ContactBase and PersonaBase derive from this class. Their wrappers override only a few members,
 * so the rest still throw on those objects.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Inherits load, schema and property access from ServiceObjectBase, and adds item properties
    /// and persistence operations.
    /// </summary>
    public abstract class ItemBase : ServiceObjectBase
    {
        /// <summary>
        /// Protected, so instances exist only through subclasses.
        /// </summary>
        protected ItemBase()
        {
        }

        /// <summary>
        /// Static, so callers can bind without already holding an item; being in the same assembly
        /// lets it reach the service's protected internal Bind. The result and any failure come
        /// from the service override, and the base override throws NotImplementedException.
        /// </summary>
        public static ItemBase Bind(ExchangeBaseService service, ItemId id) => service.Bind(id);
        public static ItemBase Bind(ExchangeBaseService service, ItemId id, PropertySet propertySet) => service.Bind(id, propertySet);

        /// <summary>
        /// Read-only properties have no setter to override, while properties with both accessors
        /// throw from each. EmailMessageWrapper overrides both accessors of Subject, so setting
        /// Subject works there while every other setter still throws.
        /// </summary>
        public virtual ResponseActions AllowedResponseActions => throw new NotImplementedException();
        public virtual ArchiveTag ArchiveTag { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual AttachmentCollection Attachments => throw new NotImplementedException();
        public virtual MessageBody Body { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual StringList Categories { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual ConversationId ConversationId => throw new NotImplementedException();
        public virtual string Culture { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual DateTime DateTimeCreated => throw new NotImplementedException();
        public virtual DateTime DateTimeReceived => throw new NotImplementedException();
        public virtual DateTime DateTimeSent => throw new NotImplementedException();
        public virtual string DisplayCc => throw new NotImplementedException();
        public virtual string DisplayTo => throw new NotImplementedException();
        public virtual EffectiveRights EffectiveRights => throw new NotImplementedException();
        public virtual EntityExtractionResult EntityExtractionResult => throw new NotImplementedException();
        public virtual ExtendedPropertyCollection ExtendedProperties => throw new NotImplementedException();
        public virtual Flag Flag { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual bool HasAttachments => throw new NotImplementedException();
        public virtual IconIndex IconIndex => throw new NotImplementedException();
        /// <summary>
        /// Id is overridden by every item wrapper shown, so it is the one item property readable on
        /// email, contact and persona wrappers alike.
        /// </summary>
        public virtual ItemId Id => throw new NotImplementedException();
        public virtual Importance Importance { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual string InReplyTo { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual byte[] InstanceKey => throw new NotImplementedException();
        public virtual InternetMessageHeaderCollection InternetMessageHeaders => throw new NotImplementedException();
        public virtual bool IsAssociated => throw new NotImplementedException();
        public virtual bool IsAttachment => throw new NotImplementedException();
        public virtual bool IsDraft => throw new NotImplementedException();
        public virtual bool IsFromMe => throw new NotImplementedException();
        public virtual bool IsReminderSet { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual bool IsResend => throw new NotImplementedException();
        public virtual bool IsSubmitted => throw new NotImplementedException();
        public virtual bool IsUnmodified => throw new NotImplementedException();
        public virtual string ItemClass { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual string LastModifiedName => throw new NotImplementedException();
        public virtual DateTime LastModifiedTime => throw new NotImplementedException();
        public virtual MimeContent MimeContent { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual MimeContentUTF8 MimeContentUTF8 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual NormalizedBody NormalizedBody => throw new NotImplementedException();
        public virtual FolderId ParentFolderId => throw new NotImplementedException();
        public virtual PolicyTag PolicyTag { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual string Preview => throw new NotImplementedException();
        public virtual DateTime ReminderDueBy { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual int ReminderMinutesBeforeStart { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>
        /// Nullable, so an override can return null, and callers must check HasValue before reading
        /// the date.
        /// </summary>
        public virtual DateTime? RetentionDate => throw new NotImplementedException();
        public virtual Sensitivity Sensitivity { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual int Size => throw new NotImplementedException();
        public virtual byte[] StoreEntryId => throw new NotImplementedException();
        public virtual string Subject { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual TextBody TextBody => throw new NotImplementedException();
        public virtual UniqueBody UniqueBody => throw new NotImplementedException();
        public virtual string WebClientEditFormQueryString => throw new NotImplementedException();
        public virtual string WebClientReadFormQueryString => throw new NotImplementedException();

        /// <summary>
        /// Copy and Move each have a FolderId overload and a WellKnownFolderName overload, and they
        /// return an ItemBase instead of changing this instance.
        /// </summary>
        public virtual ItemBase Copy(FolderId destinationFolderId) => throw new NotImplementedException();
        public virtual ItemBase Copy(WellKnownFolderName destinationFolderName) => throw new NotImplementedException();
        /// <summary>
        /// The Delete overloads differ only by suppressReadReceipts; DeleteMode selects how the
        /// server removes the item.
        /// </summary>
        public virtual void Delete(DeleteMode deleteMode) => throw new NotImplementedException();
        public virtual void Delete(DeleteMode deleteMode, bool suppressReadReceipts) => throw new NotImplementedException();
        public virtual ItemBase Move(FolderId destinationFolderId) => throw new NotImplementedException();
        public virtual ItemBase Move(WellKnownFolderName destinationFolderName) => throw new NotImplementedException();
        /// <summary>
        /// Take definitions such as those in Helpers.ExtendedProperties; the bool result of
        /// RemoveExtendedProperty comes from the override.
        /// </summary>
        public virtual bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition) => throw new NotImplementedException();
        /// <summary>
        /// The Save overloads differ by target folder: none, a FolderId, or a well-known folder
        /// name.
        /// </summary>
        public virtual void Save() => throw new NotImplementedException();
        public virtual void Save(FolderId parentFolderId) => throw new NotImplementedException();
        public virtual void Save(WellKnownFolderName parentFolderName) => throw new NotImplementedException();
        public virtual void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) => throw new NotImplementedException();
        /// <summary>
        /// ConflictResolutionMode decides how local changes meet the server copy; the second
        /// overload adds suppressReadReceipts.
        /// </summary>
        public virtual void Update(ConflictResolutionMode conflictResolutionMode) => throw new NotImplementedException();
        public virtual void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) => throw new NotImplementedException();
    }
}
