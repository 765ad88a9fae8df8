/*
 * Models one appointment in the emulated calendar. The constructors put times in UTC and add three
 * fixed demo participants. Save moves start, end and time zones to UTC and hands the appointment
 * to DemoExchangeService, and Delete asks that service to remove it. SetParentFolderId records the
 * room calendar and derives the id from the mailbox address and the UTC start, so an appointment
 * has no id until it is placed in a folder. Transpose copies an appointment onto another day with
 * the same time of day and duration.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Demo;
using System;
using EmailAddress = Microsoft.Exchange.WebServices.Data.EmailAddress;

namespace RoomMate.Web.DataSources.Demo
{
    public class DemoAppointment : AbstractAppointment<DemoExchangeService>
    {
        private string _id;

        private Microsoft.Exchange.WebServices.Data.FolderId _parentFolderId;

        public DemoAppointment(DemoExchangeService service, EmailAddress organizer) : base(service, organizer)
        {
            // Both zones start as UTC to match the UTC Start and End values that the second
            // constructor and NormalizeTimesAsUtc store.
            StartTimeZone = TimeZoneInfo.Utc;
            EndTimeZone = TimeZoneInfo.Utc;
            AddParticipants(new[] { DemoUsers.Jane, DemoUsers.Helen, DemoUsers.Nancy });
        }

        public DemoAppointment(DemoExchangeService service, EmailAddress organizer, string subject, DateTime start, DateTime end) : this(service, organizer)
        {
            Subject = subject;
            // ToUniversalTime treats Local or Unspecified input as local time and leaves Utc input
            // unchanged.
            Start = start.ToUniversalTime();
            End = end.ToUniversalTime();
        }

        /// <summary>
        /// Each read builds a new ItemId from the string key, and the result is null until
        /// SetParentFolderId has run.
        /// </summary>
        public override ItemId Id => _id == null ? null : new ItemId(_id);

        public virtual FolderId ParentFolderId => _parentFolderId;

        /// <summary>
        /// Fixes datetime handling in emulated exchange server
        /// </summary>
        private void NormalizeTimesAsUtc()
        {
            Start = StartUtc;
            End = EndUtc;
            StartTimeZone = TimeZoneInfo.Utc;
            EndTimeZone = TimeZoneInfo.Utc;
        }

        public override void Save(FolderId parentFolderId)
        {
            NormalizeTimesAsUtc();
            _service.Save(this, parentFolderId);
        }

        public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            NormalizeTimesAsUtc();
        }

        public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            _service.Delete(this);
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares reference-typed state such as
        /// participants with the source. Example: a 09:30–10:45 UTC appointment transposed to day D
        /// starts at D+09:30 and ends at D+10:45. The day argument is expected at midnight, because
        /// its own time of day is added to the start.
        /// </summary>
        internal DemoAppointment Transpose(DateTime day)
        {
            var result = (DemoAppointment)MemberwiseClone();
            // The id is cleared and then rebuilt by SetParentFolderId from the new start, so the
            // copy does not carry the template's key.
            result._id = null;
            var duration = EndUtc - StartUtc;
            result.Start = day.Add(StartUtc.TimeOfDay);
            result.End = result.Start.Add(duration);
            result.SetParentFolderId(ParentFolderId);
            return result;
        }

        internal void SetParentFolderId(FolderId folderId)
        {
            _parentFolderId = folderId;
            // The key is "mailbox/UTC start to the second", so two appointments in one mailbox
            // that start in the same second get equal ids.
            _id = $"{folderId.Mailbox.Address}/{StartUtc.ToString("yyyy-MM-dd@HH:mm:ss")}";
        }
    }
}
