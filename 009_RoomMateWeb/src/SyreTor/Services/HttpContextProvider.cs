using System.Web;

namespace SyreTor.Services
{
    public interface IHttpContextProvider
    {
        /// <summary>The context of the request being served; null outside a request.</summary>
        HttpContextBase Current { get; }
    }
}

namespace SyreTor.Services.Impl
{
    public class HttpContextProvider : IHttpContextProvider
    {
        /// <summary>
        /// Each read gives a new wrapper. The result is null on threads that serve no request.
        /// </summary>
        public HttpContextBase Current => HttpContext.Current == null ? null : new HttpContextWrapper(HttpContext.Current);
    }
}
