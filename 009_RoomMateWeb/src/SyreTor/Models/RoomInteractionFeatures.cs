/*
 * Holds a screen's interaction switches and the timing rules for confirming meetings. A meeting's
 * confirmation window runs from ConfirmationInAdvanceLimit minutes before its start to
 * ConfirmationDeadlineLimit minutes after it. IsInConfirmationPhase tests whether now falls in
 * that window, and CalculateRemainingConfirmationSeconds counts down to the window's end.
 * VerifyFeatureSupport checks each enabled feature against the permissions in an
 * InteractionFeatureSupport and builds a numbered message.
 */
using System;
using System.Text;
using ExchangeWebServicesAbstractions;
using Tallerel;
using CalteRo;

namespace SyreTor.Models
{
	public class RoomInteractionFeatures
	{
		public bool BookingEnabled { get; set; }
		public bool ConfirmationEnabled { get; set; }
		public bool ReschedulingEnabled { get; set; }
		public bool PinCodeRequired { get; set; }
		public int ConfirmationInAdvanceLimit { get; set; }
		public int ConfirmationDeadlineLimit { get; set; }
	    /// <summary>
	    /// This is the window length in minutes. For example, 10 minutes in advance plus a 5-minute
	    /// deadline gives 15.
	    /// </summary>
	    public int ConfirmationPhaseDuration => this.ConfirmationInAdvanceLimit + this.ConfirmationDeadlineLimit;

        public bool IsInteractive => this.BookingEnabled || this.ConfirmationEnabled || this.ReschedulingEnabled;

		internal int CalculateRemainingConfirmationSeconds(AppointmentBase appointment)
		{
			var meetingUtcPeriod = appointment.GetUtcAppointmentPeriod();
			// Zero is returned outside the phase, the same value as a deadline just reached.
			if (!IsInConfirmationPhase(appointment)) return 0;

			// For example, a start of 09:00 with a deadline limit of 5 puts the deadline at 09:05,
			// so 09:02:30 gives 150 seconds. Negative values are clamped to 0.
			var deadlineTimeUtc = meetingUtcPeriod.Start.AddMinutes(this.ConfirmationDeadlineLimit);
		    var remainingConfirmationSeconds = deadlineTimeUtc.Subtract(SystemTime.UtcNow()).TotalSeconds;
			return (int)Math.Max(remainingConfirmationSeconds, 0);
		}
		
	    internal bool IsInConfirmationPhase(AppointmentBase appointment)
		{
			if (!this.ConfirmationEnabled) return false;
			if (appointment.ZonedStart().LocalTime.TimeOfDay == new TimeSpan(0, 0, 0)) return false; // This is an all-day event that we never respect the confirmation of.
			var meetingUtcPeriod = appointment.GetUtcAppointmentPeriod();
			var utcNow = SystemTime.UtcNow();
			if (meetingUtcPeriod.End < utcNow) return false; // This is a past meeting

			// For example, a start of 09:00, 10 minutes in advance and a 5-minute deadline give a
			// UTC window of 08:50 to 09:05.
			var startOfConfirmationPhaseUtc = meetingUtcPeriod.Start.AddMinutes(- this.ConfirmationInAdvanceLimit);
			var endOfConfirmationPhaseUtc = meetingUtcPeriod.Start.AddMinutes(this.ConfirmationDeadlineLimit);
			var confirmationPeriod = new DateTimeRange(startOfConfirmationPhaseUtc, endOfConfirmationPhaseUtc);

		    return confirmationPeriod.Includes(utcNow);
		}

		internal bool VerifyFeatureSupport(InteractionFeatureSupport interactionFeatureSupport, out string message)
		{
			var sb = new StringBuilder();
			int numFeatureErrors = 0;
			// Only enabled features are checked. Each missing permission gets the next number, so
			// failing booking and rescheduling produce lines "1)" and "2)".
			if (BookingEnabled && !interactionFeatureSupport.CanBook)
			{
				++numFeatureErrors;
				sb.AppendLine(numFeatureErrors + ") Your service account is not authorized to create bookings of this room.");
            }

			if (ConfirmationEnabled && !interactionFeatureSupport.CanConfirm)
			{
				++numFeatureErrors;
				sb.AppendLine(numFeatureErrors + ") Your service account is not authorized to cancel bookings of this room, which is required for the confirmation feature to work.");
			}

			if (ReschedulingEnabled && !interactionFeatureSupport.CanReschedule)
			{
				++numFeatureErrors;
				sb.AppendLine(numFeatureErrors + ") Your service account is not authorized to reschedule bookings of this room.");
			}

			if (numFeatureErrors == 0)
			{
				sb.AppendLine("Congratulations. Your service account is authorized to perform the selected interactivity features.");
			}

			message = sb.ToString();
			// The result is true only when no enabled feature lacks support, and message is
			// assigned in both cases.
			return numFeatureErrors == 0;
		}
	}

	public class InteractionFeatureSupport
	{
		public bool CanBook { get; set; }
		public bool CanConfirm { get; set; }
		public bool CanReschedule { get; set; }
	}
}
