/*
 * Pairs the organizer's and the invitee's AppointmentResolutionResult for one invitation, so the
 * two lookups can be compared or reported together.
 */
namespace CalteRo
{
    using System;

    public class AppointmentInvitationResolutionResult
    {
        public AppointmentResolutionResult OrganizerAppointment { get; private set; }
        public AppointmentResolutionResult InviteeAppointment { get; private set; }

        /// <summary>
        /// Only the wrappers must be non-null; either result may itself describe a failure or a
        /// not-found lookup.
        /// </summary>
        public AppointmentInvitationResolutionResult(AppointmentResolutionResult organizerAppointmentResolutionResult, AppointmentResolutionResult inviteeAppointmentResolutionResult)
        {
            if (organizerAppointmentResolutionResult == null) { throw new ArgumentNullException(nameof(organizerAppointmentResolutionResult)); }
            if (inviteeAppointmentResolutionResult == null) { throw new ArgumentNullException(nameof(inviteeAppointmentResolutionResult)); }
            OrganizerAppointment = organizerAppointmentResolutionResult;
            InviteeAppointment = inviteeAppointmentResolutionResult;
        }
    }
}
