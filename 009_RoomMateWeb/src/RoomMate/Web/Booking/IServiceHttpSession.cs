/*
 * Performs ServiceRequest calls against a service URL under a login and exposes a
 * WebRequestResult. The generic overload returns a typed result directly.
 */
using Tallerel.Net;

namespace RoomMate.Web.Booking
{
    public interface IServiceHttpSession
    {
        string ServiceUrl { get; }
        string ServiceLogin { get; }

        WebRequestResult Result { get; }

        void PerformWebRequest(ServiceRequest serviceRequest);

        TWebServiceResult PerformWebRequest<TResult, TWebServiceResult>(ServiceRequest<TResult, TWebServiceResult> serviceRequest);
    }
}
