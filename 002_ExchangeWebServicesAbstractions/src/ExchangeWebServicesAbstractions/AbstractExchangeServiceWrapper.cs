/*
 * Turns native EWS objects into this library's wrapper types. Each CreateWrapperFor overload tests
 * the runtime type of the object it gets and builds the matching wrapper, passing this service so
 * the wrapper can make further calls through it. The generic overloads call the non-generic ones
 * and cast the result to the type the caller asks for. A type with no mapping raises
 * NotImplementedException. GetStreamingSubscriptionById builds a subscription object from an id
 * alone and wraps it the same way.
 */
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions.Internal;

namespace ExchangeWebServicesAbstractions
{
    public abstract class AbstractExchangeServiceWrapper : ExchangeBaseService, IExchangeServiceWrapper
    {
        /// <summary>
        /// Native service that the wrappers are built against; derived classes supply it, and
        /// GetStreamingSubscriptionById binds new subscriptions to it.
        /// </summary>
        protected internal virtual ExchangeService Service { get; }

        /// <summary>
        /// The cast throws InvalidCastException when the wrapper picked for the item's runtime type
        /// is not a T.
        /// </summary>
        internal T CreateWrapperFor<T>(Item item) where T: ItemBase
        {
            return (T)CreateWrapperFor(item);
        }

        /// <summary>
        /// Applies the same casting rule as the Item overload to the two response types mapped
        /// below.
        /// </summary>
        internal T CreateWrapperFor<T>(ServiceResponse response) where T: ServiceResponseBase
        {
            return (T)CreateWrapperFor(response);
        }

        private ServiceResponseBase CreateWrapperFor(ServiceResponse response)
        {
            if (response == null)
            {
                throw new System.ArgumentNullException("response");
            }
            // Only two response types are mapped, and the AttendeeAvailability wrapper is the only
            // one built without a reference to this service.
            if (response is GetItemResponse)
            {
                return new GetItemResponseWrapper((GetItemResponse)response, this);
            }
            if (response is AttendeeAvailability)
            {
                return new AttendeeAvailabilityWrapper((AttendeeAvailability)response);
            }
            throw new System.NotImplementedException("A wrapper for Item type '" + response.GetType() + "' has not been implemented yet!");
        }

        protected internal virtual ItemBase CreateWrapperFor(Item item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }
            // The is tests also match subclasses, so any item derived from EmailMessage lands here
            // before the later checks run.
            if (item is EmailMessage)
            {
                return new EmailMessageWrapper((EmailMessage)item, this);
            }
            if (item is Appointment)
            {
                Appointment appointment = item as Appointment;
                AppointmentType appointmentType;
                // AppointmentType may not be loaded. When TryGetProperty fails, or the type is
                // neither Occurrence nor Exception, the plain AppointmentWrapper is used. For
                // example, an occurrence bound with its type loaded gets
                // AppointmentOccurrenceWrapper, whose Update also flags the recurring master.
                if (appointment.TryGetProperty(AppointmentSchema.AppointmentType, out appointmentType))
                {
                    if (appointmentType == AppointmentType.Occurrence || appointmentType ==  AppointmentType.Exception)
                    {
                        return new AppointmentOccurrenceWrapper(appointment, this);
                    }
                }

                return new AppointmentWrapper(appointment, this);
            }
            if (item is Contact)
            {
                return new ContactWrapper((Contact)item, this);
            }
            if (item is Persona)
            {
                return new PersonaWrapper((Persona)item, this);
            }
            throw new System.NotImplementedException("A wrapper for Item type '" + item.GetType() + "' has not been implemented yet!");
        }

        /// <summary>
        /// Only ItemChange is mapped, and the cast fails if TChange is not a base of the wrapper
        /// that gets built.
        /// </summary>
        protected internal virtual TChange CreateWrapperFor<TChange>(Change change) where TChange: ChangeBase
        {
            return (TChange)CreateWrapperFor(change);
        }

        private ChangeBase CreateWrapperFor(Change change)
        {
            if (change == null)
            {
                throw new System.ArgumentNullException("change");
            }
            if (change is ItemChange)
            {
                return new ItemChangeWrapper((ItemChange)change, this);
            }
            throw new System.NotImplementedException("A wrapper for Change type '" + change.GetType() + "' has not been implemented yet!");
        }

        protected internal virtual FolderBase CreateWrapperFor(Folder folder)
        {
            if (folder is CalendarFolder)
            {
                return new CalendarFolderWrapper((CalendarFolder)folder, this);
            }
            // This is an exact type match. Folder subclasses other than CalendarFolder, such as
            // ContactsFolder or SearchFolder, reach the exception instead of getting a generic
            // FolderWrapper.
            if (folder.GetType() == typeof(Folder))
            {
                return new FolderWrapper(folder, this);
            }
            throw new System.NotImplementedException("A wrapper for Folder type '" + folder.GetType() + "' has not been implemented yet!");
        }

        protected internal virtual CalendarResponseMessageBase<MeetingResponseBase> CreateWrapperFor<TMessageNative>(CalendarResponseMessage<TMessageNative> message) where TMessageNative : EmailMessage
        {
            // Only decline responses are mapped; any other calendar response message throws.
            DeclineMeetingInvitationMessage nativeMessage = message as DeclineMeetingInvitationMessage;
            if (nativeMessage != null)
            {
                return new DeclineMeetingInvitationMessageWrapper(nativeMessage, this);
            }
            throw new System.NotImplementedException("A wrapper for CalendarResponseMessage type '" + message.GetType() + "' has not been implemented yet!");
        }

        private StreamingSubscriptionBase CreateWrapperFor(StreamingSubscription subscription)
        {
            return new StreamingSubscriptionWrapper(subscription, this);
        }

        StreamingSubscriptionBase IExchangeServiceWrapper.GetStreamingSubscriptionById(string subscriptionId)
        {
            // Builds a subscription object bound to Service and writes the given id straight into
            // its field named "id" by reflection. Renaming that field in the library would break
            // this lookup.
            StreamingSubscription streamingSubscription = TypeFactory.CreateInstance<StreamingSubscription>(Service);
            Utils.GetField(streamingSubscription.GetType(), "id").SetValue(streamingSubscription, subscriptionId);

            return CreateWrapperFor(streamingSubscription);
        }
    }
}
