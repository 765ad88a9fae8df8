/*
 * Gives access to the ServiceObject that an implementing wrapper holds.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public interface IServiceObjectWrapper
    {
        ServiceObject ServiceObject { get; }
    }
}
