/*
 * Minimal name-resolution result that carries only a mailbox, returned from Mailbox exactly as
 * passed in.
 */
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Common
{
    public class CustomNameResolution : ExchangeWebServicesAbstractions.NameResolutionBase
    {
        private readonly EmailAddress _address;

        public CustomNameResolution(EmailAddress address)
        {
            _address = address;
        }

        public override EmailAddress Mailbox => _address;
    }
}
