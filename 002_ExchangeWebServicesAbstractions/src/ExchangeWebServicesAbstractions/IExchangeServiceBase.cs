/*
 * Exposes the connection, credential, tracing and proxy settings of an EWS service, so code can
 * configure a service through this interface. The requested version and the server info are
 * read-only.
 */
using System.Collections.Generic;
using System.Net;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public interface IExchangeServiceBase
    {
        string ConnectionGroupName { get; set; }
        CookieContainer CookieContainer { get; set; }
        ExchangeCredentials Credentials { get; set; }
        IDictionary<string, string> HttpHeaders { get; }
        bool KeepAlive { get; set; }
        bool PreAuthenticate { get; set; }
        int Timeout { get; set; }
        ITraceListener TraceListener { get; set; }
        TraceFlags TraceFlags { get; set; }
        bool TraceEnabled { get; set; }
        bool UseDefaultCredentials { get; set; }
        string UserAgent { get; set; }
        IWebProxy WebProxy { get; set; }
        ExchangeVersion RequestedServerVersion { get; }
        ExchangeServerInfo ServerInfo { get; }
    }
}
