/*
 * Wraps an appointment that is one occurrence or exception of a recurring series, and the
 * constructor refuses any other appointment type. Each Update overload first checks whether
 * required attendees, optional attendees or resources changed. If they did, it binds the recurring
 * master and sets the master's PidLidFExceptionalAttendees extended property to true. Only then is
 * the occurrence itself saved through the base Update.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions.Helpers;

namespace ExchangeWebServicesAbstractions
{
    public class AppointmentOccurrenceWrapper : AppointmentWrapper
    {
        public AppointmentOccurrenceWrapper(Appointment appointment, AbstractExchangeServiceWrapper service) : base(appointment, service)
        {
            if (appointment == null)
            {
                throw new ArgumentNullException("appointment");
            }
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            // Single and RecurringMaster appointments are refused with
            // ArgumentOutOfRangeException; AbstractExchangeServiceWrapper builds this wrapper only
            // after finding Occurrence or Exception.
            if (appointment.AppointmentType != AppointmentType.Occurrence && appointment.AppointmentType != AppointmentType.Exception)
            {
                throw new ArgumentOutOfRangeException("appointment", "Expected an appointment that represents an occurrence in recurrence");
            }
        }

        public override void Update(ConflictResolutionMode conflictResolutionMode)
        {
            // The master is flagged before the occurrence is saved, so if updating the master
            // throws, the occurrence update never runs.
            OnOccurrenceUpdate();
            base.Update(conflictResolutionMode);
        }

        public override void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts)
        {
            OnOccurrenceUpdate();
            base.Update(conflictResolutionMode, suppressReadReceipts);
        }

        public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            OnOccurrenceUpdate();
            base.Update(conflictResolutionMode, sendInvitationsOrCancellationsMode);
        }

        private void OnOccurrenceUpdate()
        {
            // If we updated attendees and/or resources, then this is a exception/occurrence
            // and the parent must set an flag on its extended properties. 
            // More details in [MS-OXCICAL]
            if (this.IsPropertyUpdated(AppointmentSchema.RequiredAttendees) ||
                this.IsPropertyUpdated(AppointmentSchema.OptionalAttendees) ||
                this.IsPropertyUpdated(AppointmentSchema.Resources))
            {
                //bind recurring master appointment and set its extended property
                ExchangeBaseService service = this.Service;
                // BindToRecurringMaster takes the occurrence's own id to locate its master.
                ItemId occurrenceMasterId = this.Id;
                // Only the id and the flag are requested from the server for the master.
                PropertySet loadPropSet = new PropertySet(BasePropertySet.IdOnly);
                loadPropSet.Add(Helpers.ExtendedProperties.PidLidFExceptionalAttendees);
                AppointmentBase master = AppointmentBase.BindToRecurringMaster(service, occurrenceMasterId, loadPropSet);

                // a recurring meeting that contain attendee and/or resource exceptions/occurrences, PidLidFExceptionalAttendees should be set to 1
                // otherwise, we will missing the attendees that brings from the exceptions/occurrences
                bool hasExceptionalAttendees;
                // A missing property counts the same as false. When the flag is already true, no
                // second update is sent.
                if (!master.TryGetProperty<bool>(Helpers.ExtendedProperties.PidLidFExceptionalAttendees, out hasExceptionalAttendees)
                    || !hasExceptionalAttendees)
                {
                    master.SetExtendedProperty(Helpers.ExtendedProperties.PidLidFExceptionalAttendees, true);
                    // AlwaysOverwrite writes the flag even if the master changed on the server
                    // after it was bound.
                    master.Update(ConflictResolutionMode.AlwaysOverwrite);
                }
            }
        }
    }
}
