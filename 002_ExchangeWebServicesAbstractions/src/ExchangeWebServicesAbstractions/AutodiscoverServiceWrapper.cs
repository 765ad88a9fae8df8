/*
 * Implements the autodiscover abstraction by delegating to one AutodiscoverService held in a
 * field. Properties read and write through to that service at call time, so the wrapper keeps no
 * copy of any setting. The two user-settings queries are routed through Execute, which is the
 * single place where a subclass can run code around every remote call. SetService sets the target
 * and may be called again by subclasses.
 */
namespace ExchangeWebServicesAbstractions;

using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Net;
public class AutodiscoverServiceWrapper : AutodiscoverServiceBase
{
    /// <summary>
    /// Not readonly, because SetService can replace it after construction. Every member
    /// dereferences it on each call, so a swap redirects all later reads, writes and queries.
    /// </summary>
    private AutodiscoverService _service;

    const string GetFederationSoapRequestTemplate = @"<?xml version=""1.0"" encoding=""utf-8""?> 
<soap:Envelope xmlns:exm=""http://schemas.microsoft.com/exchange/services/2006/messages""
           xmlns:ext=""http://schemas.microsoft.com/exchange/services/2006/types""
           xmlns:a=""http://www.w3.org/2005/08/addressing""
           xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""
           xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" 
           xmlns:xsd=""http://www.w3.org/2001/XMLSchema""> 
    <soap:Header> 
        <a:MessageID>urn:uuid:6389558d-9e05-465e-ade9-aae14c4bcd10</a:MessageID> 
        <a:Action soap:mustUnderstand=""1"">http://schemas.microsoft.com/exchange/2010/Autodiscover/Autodiscover/GetFederationInformation
        </a:Action> 
        <a:To soap:mustUnderstand=""1"">{0}</a:To> 
        <a:ReplyTo>
            <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address> 
        </a:ReplyTo> 
    </soap:Header> 
    <soap:Body> 
        <GetFederationInformationRequestMessage 
            xmlns=""http://schemas.microsoft.com/exchange/2010/Autodiscover""> 
            <Request> 
                <Domain>{1}</Domain> 
            </Request> 
        </GetFederationInformationRequestMessage>
    </soap:Body> 
</soap:Envelope>
";

    public AutodiscoverServiceWrapper(AutodiscoverService service)
    {
        SetService(service);
    }

    /// <summary>
    /// Rejects null before assigning, so _service is never null after construction. The constructor
    /// relies on this check rather than repeating it.
    /// </summary>
    protected void SetService(AutodiscoverService service)
    {
        if (service == null) throw new ArgumentNullException(nameof(service));
        _service = service;
    }


    /// <summary>
    /// Handlers attach to whichever service is current. After SetService swaps services, a remove
    /// goes to the new service and leaves the handler on the old one.
    /// </summary>
    public override event ResponseHeadersCapturedHandler OnResponseHeadersCaptured
    {
        add
        {
            _service.OnResponseHeadersCaptured += value;
        }

        remove
        {
            _service.OnResponseHeadersCaptured -= value;
        }
    }

    public override bool AcceptGzipEncoding { get => _service.AcceptGzipEncoding; set => _service.AcceptGzipEncoding = value; }
    public override string ClientRequestId { get => _service.ClientRequestId; set => _service.ClientRequestId = value; }
    public override string ConnectionGroupName { get => _service.ConnectionGroupName; set => _service.ConnectionGroupName = value; }
    public override CookieContainer CookieContainer { get => _service.CookieContainer; set => _service.CookieContainer = value; }
    public override ExchangeCredentials Credentials { get => _service.Credentials; set => _service.Credentials = value; }
    public override IDictionary<string, string> HttpHeaders => _service.HttpHeaders;
    public override IDictionary<string, string> HttpResponseHeaders => _service.HttpResponseHeaders;
    public override bool KeepAlive { get => _service.KeepAlive; set => _service.KeepAlive = value; }
    public override bool PreAuthenticate { get => _service.PreAuthenticate; set => _service.PreAuthenticate = value; }
    public override ExchangeVersion RequestedServerVersion => _service.RequestedServerVersion;
    public override bool SendClientLatencies { get => _service.SendClientLatencies; set => _service.SendClientLatencies = value; }
    /// <summary>
    /// Only the getter is overridden, so the base's internal setter still throws if anything in
    /// this assembly assigns it.
    /// </summary>
    public override ExchangeServerInfo ServerInfo => _service.ServerInfo;
    public override int Timeout { get => _service.Timeout; set => _service.Timeout = value; }
    public override bool TraceEnabled { get => _service.TraceEnabled; set => _service.TraceEnabled = value; }
    public override TraceFlags TraceFlags { get => _service.TraceFlags; set => _service.TraceFlags = value; }
    public override ITraceListener TraceListener { get => _service.TraceListener; set => _service.TraceListener = value; }
    public override bool UseDefaultCredentials { get => _service.UseDefaultCredentials; set => _service.UseDefaultCredentials = value; }
    public override string UserAgent { get => _service.UserAgent; set => _service.UserAgent = value; }
    public override IWebProxy WebProxy { get => _service.WebProxy; set => _service.WebProxy = value; }
    /// <summary>
    /// Captures the arguments in a closure and passes it to Execute, so any override of Execute
    /// runs around this service call.
    /// </summary>
    public override GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
    {
        return Execute(() => _service.GetUserSettings(userSmtpAddress, userSettingNames));
    }
    /// <summary>
    /// Same routing as GetUserSettings. The address sequence is handed on without being enumerated
    /// here.
    /// </summary>
    public override GetUserSettingsResponseCollection GetUsersSettings(IEnumerable<string> userSmtpAddresses, params UserSettingName[] userSettingNames)
    {
        return Execute(() => _service.GetUsersSettings(userSmtpAddresses, userSettingNames));
    }

    public override string Domain { get => _service.Domain; set => _service.Domain = value; }
    public override Uri Url { get => _service.Url; set => _service.Url = value; }
    public override bool? IsExternal => _service.IsExternal;
    public override AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get => _service.RedirectionUrlValidationCallback; set => _service.RedirectionUrlValidationCallback = value; }
    public override bool EnableScpLookup { get => _service.EnableScpLookup; set => _service.EnableScpLookup = value; }
    public override Func<string, ICollection<string>> GetScpUrlsForDomainCallback { get => _service.GetScpUrlsForDomainCallback; set => _service.GetScpUrlsForDomainCallback = value; }

    /// <summary>
    /// By default it just invokes the delegate and returns its result, and exceptions from the
    /// service propagate unchanged. Being protected internal and virtual, it can be overridden by
    /// subclasses or called within this assembly, which gives one place to add handling around both
    /// queries.
    /// </summary>
    protected internal virtual T Execute<T>(Func<T> action)
    {
        return action();
    }
}
