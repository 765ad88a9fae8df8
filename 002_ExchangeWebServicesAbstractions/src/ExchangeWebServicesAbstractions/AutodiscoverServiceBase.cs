/*
 * Abstract surface of an autodiscover client that also satisfies IExchangeServiceBase: connection,
 * credential, tracing and lookup settings, plus the two user-settings queries. Every member throws
 * NotImplementedException, including both event accessors. A subclass must therefore override each
 * member its callers touch, and any member left alone fails at first use rather than at compile
 * time.
 */
namespace ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Net;
public abstract class AutodiscoverServiceBase : IExchangeServiceBase
{
    /// <summary>
    /// Protected, so only subclasses can construct it; no state is held here.
    /// </summary>
    protected AutodiscoverServiceBase()
    {
    }

    public virtual bool AcceptGzipEncoding { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual string ClientRequestId { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual string ConnectionGroupName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual CookieContainer CookieContainer { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual ExchangeCredentials Credentials { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

    public virtual IDictionary<string, string> HttpHeaders => throw new NotImplementedException();
    public virtual IDictionary<string, string> HttpResponseHeaders => throw new NotImplementedException();

    public virtual bool KeepAlive { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    /// <summary>
    /// Both add and remove throw, so even subscribing a handler fails on a subclass that does not
    /// override this event.
    /// </summary>
    public virtual event ResponseHeadersCapturedHandler OnResponseHeadersCaptured
    {
        add
        {
            throw new NotImplementedException();
        }

        remove
        {
            throw new NotImplementedException();
        }
    }

    public virtual bool PreAuthenticate { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual ExchangeVersion RequestedServerVersion => throw new NotImplementedException();
    public virtual bool SendClientLatencies { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

    /// <summary>
    /// The setter is internal, so only this assembly can assign it. An override may replace just
    /// the getter and leave this throwing setter in place.
    /// </summary>
    public virtual ExchangeServerInfo ServerInfo
    {
        get => throw new NotImplementedException();

        internal set => throw new NotImplementedException();
    }

    public virtual int Timeout { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

    public virtual bool TraceEnabled { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual TraceFlags TraceFlags { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual ITraceListener TraceListener { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual bool UseDefaultCredentials { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual string UserAgent { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual IWebProxy WebProxy { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

    /// <summary>
    /// Queries the named settings for one mailbox. The params array lets callers list setting names
    /// inline, and listing none passes a zero-length array.
    /// </summary>
    public virtual GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Batch form of GetUserSettings: it takes many addresses in one call and returns a single
    /// response collection.
    /// </summary>
    public virtual GetUserSettingsResponseCollection GetUsersSettings(IEnumerable<string> userSmtpAddresses, params UserSettingName[] userSettingNames)
    {
        throw new NotImplementedException();
    }

    public virtual string Domain { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual Uri Url { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    /// <summary>
    /// Typed as bool?, so callers must handle null as well as true and false.
    /// </summary>
    public virtual bool? IsExternal => throw new NotImplementedException();
    public virtual AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public virtual bool EnableScpLookup { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    /// <summary>
    /// Per its Func&lt;string, ICollection&lt;string&gt;&gt; type, the callback maps a domain
    /// string to a collection of URL strings.
    /// </summary>
    public virtual Func<string, ICollection<string>> GetScpUrlsForDomainCallback { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
}
