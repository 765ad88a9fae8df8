/*
 * Read-only appointment for a booking identified by a string id. It takes times, subject and
 * participants from AbstractAppointment, and Save, Update and Delete all throw
 * NotSupportedException.
 */
using System;
using RoomMate.Web.DataSources.Common;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotAppointment : AbstractAppointment<CobotExchangeService>
    {
        /// <summary>
        /// When no organizer is given, an empty EmailAddress stands in for it rather than null.
        /// </summary>
        public CobotAppointment(CobotExchangeService service)
            : this(service, new EmailAddress())
        {
        }
        public CobotAppointment(CobotExchangeService service, EmailAddress organizer)
            : base(service, organizer)
        {
        }

        public string CobotId
        {
            get;
            set;
        }

        /// <summary>
        /// A new ItemId is built from CobotId on every read, so Id always follows the current
        /// CobotId value.
        /// </summary>
        public override ItemId Id => new ItemId(CobotId);

        public override void Save(FolderId parentFolderId)
        {
            throw new NotSupportedException();
        }

        public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            throw new NotSupportedException();
        }

        public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            throw new NotSupportedException();
        }
    }
}
