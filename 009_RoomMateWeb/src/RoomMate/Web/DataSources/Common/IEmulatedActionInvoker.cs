/*
 * Takes an Exchange ServiceError. The generic variant, covariant in T, returns a value from Throw.
 */
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Common
{
    public interface IEmulatedActionInvoker
    {
        void Throw(ServiceError serviceError);
    }

    public interface IEmulatedActionInvoker<out T>
    {
        T Throw(ServiceError serviceError);
    }
}
