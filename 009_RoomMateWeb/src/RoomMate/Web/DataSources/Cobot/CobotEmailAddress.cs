/*
 * Carries the Cobot space subdomain alongside the resource id, which is held in the address slot.
 */
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotEmailAddress : EmailAddress
    {
        public CobotEmailAddress(string name, string id, string subdomain) : base(name, id)
        {
            Subdomain = subdomain;
        }

        public string Subdomain { get; private set; }
    }
}
