/*
 * In-memory appointment base for the emulated services. It keeps times, zones, subject, location,
 * sensitivity and participants in its own storage and leaves identity and persistence to
 * subclasses. Zones start as UTC, and StartUtc and EndUtc convert non-UTC values through the
 * matching zone. Most members are sealed, so subclasses cannot change this storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions;

namespace RoomMate.Web.DataSources.Common
{
    public abstract class AbstractAppointment<TExchangeService> : AppointmentBase
        where TExchangeService : ExchangeBaseService
    {
        protected readonly TExchangeService _service;
        private readonly EmailAddress _organizer;
        private readonly List<EmailAddress> _participants = new List<EmailAddress>();

        protected AbstractAppointment(TExchangeService service, EmailAddress organizer)
        {
            // The service must be non-null. The organizer is not checked and is returned as given.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            _service = service;
            _organizer = organizer;
            StartTimeZone = TimeZoneInfo.Utc;
            EndTimeZone = TimeZoneInfo.Utc;
            Sensitivity = Sensitivity.Normal;
        }

        public sealed override ExchangeBaseService Service => _service;

        /// <summary>
        /// Reports only the start zone's id; EndTimeZone plays no part here.
        /// </summary>
        public sealed override string TimeZone
        {
            get { return StartTimeZone.Id; }
        }

        public sealed override TimeZoneInfo StartTimeZone { get; set; }
        public sealed override DateTime Start { get; set; }
        /// <summary>
        /// A Utc-kind Start is returned unchanged. Any other value is read as wall time in
        /// StartTimeZone, so 10:00 in a UTC+2 zone gives 08:00. ConvertTimeToUtc throws for a
        /// Local-kind value unless the zone is the local one.
        /// </summary>
        public DateTime StartUtc => Start.Kind == DateTimeKind.Utc ? Start : TimeZoneInfo.ConvertTimeToUtc(Start, StartTimeZone);
        public sealed override DateTime End { get; set; }
        public DateTime EndUtc => End.Kind == DateTimeKind.Utc ? End : TimeZoneInfo.ConvertTimeToUtc(End, EndTimeZone);

        public sealed override TimeZoneInfo EndTimeZone { get; set; }

        /// <summary>
        /// Participant addresses are joined with semicolons, so two participants give "a;b" and no
        /// participants give an empty string.
        /// </summary>
        public sealed override string DisplayTo 
            => string.Join(";", _participants.Select(x => x.Address));
        public sealed override string Location { get; set; }
        public sealed override EmailAddress Organizer => _organizer;
        public sealed override Sensitivity Sensitivity { get; set; }
        public sealed override string Subject { get; set; }

        public abstract override ItemId Id { get; }

        /// <summary>
        /// Replaces rather than appends: earlier participants are dropped, and the given sequence
        /// is enumerated once into the list.
        /// </summary>
        public void AddParticipants(IEnumerable<EmailAddress> participants)
        {
            _participants.Clear();
            _participants.AddRange(participants);
        }

        public abstract override void Save(FolderId parentFolderId);

        public abstract override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode);

        public abstract override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode);
    }
}
