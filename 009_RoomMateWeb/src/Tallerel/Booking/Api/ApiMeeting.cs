/*
 * Meeting record with a zoned period and an alternate period, owner and contact users, subject
 * variants, a privacy flag, and counts of internal and external participants. BookingIds holds
 * integer booking identifiers. Participants uses ApiParticipant, which carries no reference back
 * to the meeting.
 */
using System;
using ApiMeetingParticipant = Tallerel.Booking.Api.ApiMeetingParticipant;

namespace Tallerel.Booking.Api
{
    public class ApiMeeting : ApiType
    {
        public int Id { get; set; }
	    public DateTimeRangeWithZone Period { get; set; }
		public DateTimeRangeWithZone AlternatePeriod { get; set; }
		public ApiUser Owner { get; set; }
		public string AlternateOwner { get; set; }
		public ApiUser Contact { get; set; }
		public string Subject { get; set; }
        public string PublicSubject { get; set; }
		public string AlternateSubject { get; set; }
        public bool IsPrivate { get; set; }
		public string MeetingPlace { get; set; }
		public string MeetingType { get; set; }
        public int InternalParticipantCount { get; set; }
        public int ExternalParticipantCount { get; set; }
		public bool MayBeAnnounced { get; set; }

        public int[] BookingIds { get; set; }
        public ApiParticipant[] Participants { get; set; }

        public ApiMeeting() { }
	}
}
