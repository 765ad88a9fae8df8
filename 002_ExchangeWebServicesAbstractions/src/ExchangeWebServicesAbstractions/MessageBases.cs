/*
 * Declares the abstract message, contact and persona types and wraps the matching native objects.
 * Each wrapper stores the native object and the service wrapper, rejecting null for either, and
 * exposes the native object through IServiceObjectWrapper. Each overrides only the members it
 * lists, so everything else inherited from ItemBase throws NotImplementedException.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// These types add no members; they serve as distinct result types for BindEmailMessage and
    /// BindContact and as the generic argument of CalendarResponseMessageBase.
    /// </summary>
    public abstract class EmailMessageBase : ItemBase { }
    public abstract class MeetingResponseBase : EmailMessageBase { }
    public abstract class ContactBase : ItemBase { }

    public abstract class PersonaBase : ItemBase
    {
        public virtual string PersonaType => throw new NotImplementedException();
    }

    /// <summary>
    /// Derives neither from ItemBase nor from ServiceObjectBase, so response messages share no
    /// members with items; TMessage only ties a response to a message type.
    /// </summary>
    public abstract class CalendarResponseMessageBase<TMessage> where TMessage : EmailMessageBase { }
    public abstract class DeclineMeetingInvitationMessageBase : CalendarResponseMessageBase<MeetingResponseBase> { }

    public class EmailMessageWrapper : EmailMessageBase, IServiceObjectWrapper
    {
        private readonly EmailMessage _message;
        private readonly AbstractExchangeServiceWrapper _service;
        public EmailMessageWrapper(EmailMessage message, AbstractExchangeServiceWrapper service) { _message = message ?? throw new ArgumentNullException(nameof(message)); _service = service ?? throw new ArgumentNullException(nameof(service)); }
        /// <summary>
        /// Explicit interface member that hands out the native message only to code that casts to
        /// IServiceObjectWrapper.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _message;
        public override ItemId Id => _message.Id;
        /// <summary>
        /// Reads and writes go straight to the native message's Subject; nothing here sends the
        /// change to the server.
        /// </summary>
        public override string Subject { get => _message.Subject; set => _message.Subject = value; }
        public override ExchangeBaseService Service => _service;
    }

    public class ContactWrapper : ContactBase, IServiceObjectWrapper
    {
        private readonly Contact _contact;
        private readonly AbstractExchangeServiceWrapper _service;
        public ContactWrapper(Contact contact, AbstractExchangeServiceWrapper service) { _contact = contact ?? throw new ArgumentNullException(nameof(contact)); _service = service ?? throw new ArgumentNullException(nameof(service)); }
        ServiceObject IServiceObjectWrapper.ServiceObject => _contact;
        public override ItemId Id => _contact.Id;
        public override ExchangeBaseService Service => _service;
    }

    public class PersonaWrapper : PersonaBase, IServiceObjectWrapper
    {
        private readonly Persona _persona;
        private readonly AbstractExchangeServiceWrapper _service;
        public PersonaWrapper(Persona persona, AbstractExchangeServiceWrapper service) { _persona = persona ?? throw new ArgumentNullException(nameof(persona)); _service = service ?? throw new ArgumentNullException(nameof(service)); }
        ServiceObject IServiceObjectWrapper.ServiceObject => _persona;
        public override ItemId Id => _persona.Id;
        /// <summary>
        /// Taken from the native persona; Id and Service are the only other overrides.
        /// </summary>
        public override string PersonaType => _persona.PersonaType;
        public override ExchangeBaseService Service => _service;
    }

    /// <summary>
    /// Derives from CalendarResponseMessageBase rather than ItemBase, so it has no Id or Service
    /// members; it holds only the native message and the service.
    /// </summary>
    public class DeclineMeetingInvitationMessageWrapper : DeclineMeetingInvitationMessageBase
    {
        private readonly DeclineMeetingInvitationMessage _message;
        private readonly AbstractExchangeServiceWrapper _service;
        public DeclineMeetingInvitationMessageWrapper(DeclineMeetingInvitationMessage message, AbstractExchangeServiceWrapper service) { _message = message ?? throw new ArgumentNullException(nameof(message)); _service = service ?? throw new ArgumentNullException(nameof(service)); }
    }
}
