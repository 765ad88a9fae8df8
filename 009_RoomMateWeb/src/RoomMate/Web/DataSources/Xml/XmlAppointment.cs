/*
 * Read-only appointment built from XML room data. Its location is the room's display name, its
 * organizer has a fixed placeholder address, and its Id comes from EventId. Save, Update and
 * Delete all throw NotSupportedException.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using RoomMate.Web.DataSources.Common;

namespace RoomMate.Web.DataSources.Xml
{
    public class XmlAppointment : AbstractAppointment<XmlExchangeService>
    {
        /// <summary>
        /// Only the organizer's name comes from the data; the address is always the same
        /// placeholder.
        /// </summary>
        public XmlAppointment(XmlExchangeService service, RoomAtDisplay room, string organizerName) : base(service, new EmailAddress(organizerName, "foo@foo.org"))
        {
            Location = room.DisplayName;
        }


        public override ItemId Id
        {
            // A new ItemId wrapping EventId is created on each read, so Id reflects the current
            // EventId.
            get
            {
                return new ItemId(EventId);
            }
        }

        public string EventId { get; set; }


        public override void Save(FolderId parentFolderId)
        {
            throw new System.NotSupportedException();
        }

        public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            throw new System.NotSupportedException();
        }

        public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            throw new System.NotSupportedException();
        }
    }
}
