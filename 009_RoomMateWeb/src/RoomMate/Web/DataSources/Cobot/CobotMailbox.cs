/*
 * Mailbox keyed by the Cobot resource id, carrying the space subdomain that scoped API calls need.
 */
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotMailbox : Mailbox
    {
        public CobotMailbox(string id, string subdomain) : base(id)
        {
            Subdomain = subdomain;
        }

        public string Subdomain { get; private set; }
    }
}
