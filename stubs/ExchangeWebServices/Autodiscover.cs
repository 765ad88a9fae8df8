// Stand-in for the EWS Managed API Autodiscover client, answered from the in-memory Exchange's mailbox data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public class AutodiscoverResponseException : ServiceRemoteException
    {
        internal AutodiscoverResponseException(AutodiscoverErrorCode errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public AutodiscoverErrorCode ErrorCode { get; }
    }

    public sealed class GetUserSettingsResponse
    {
        internal GetUserSettingsResponse(string smtpAddress, AutodiscoverErrorCode errorCode, string errorMessage, IDictionary<UserSettingName, object> settings) { SmtpAddress = smtpAddress; ErrorCode = errorCode; ErrorMessage = errorMessage; Settings = settings; }
        public string SmtpAddress { get; }
        public AutodiscoverErrorCode ErrorCode { get; }
        public string ErrorMessage { get; }
        public IDictionary<UserSettingName, object> Settings { get; }
    }

    public sealed class GetUserSettingsResponseCollection : IEnumerable<GetUserSettingsResponse>
    {
        private readonly List<GetUserSettingsResponse> _responses;
        internal GetUserSettingsResponseCollection(IEnumerable<GetUserSettingsResponse> responses) { _responses = responses.ToList(); }
        public int Count => _responses.Count;
        public GetUserSettingsResponse this[int index] => _responses[index];
        public IEnumerator<GetUserSettingsResponse> GetEnumerator() => _responses.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class AutodiscoverService : ExchangeServiceBase
    {
        public AutodiscoverService(ExchangeVersion requestedServerVersion) : base(requestedServerVersion) { }
        /// <summary>
        /// Url must be set before GetUsersSettings, which otherwise throws, unlike the EWS Managed
        /// API, which looks up the endpoint from the address's domain when Url is null.
        /// </summary>
        public Uri Url { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// EnableScpLookup, Domain and both callbacks are stored but never read here, whereas the
        /// EWS Managed API uses them while it searches for the Autodiscover endpoint.
        /// </summary>
        public bool EnableScpLookup { get; set; } = true;
        public bool? IsExternal => Url == null ? (bool?)null : !Url.IsLoopback;
        public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }
        public Func<string, ICollection<string>> GetScpUrlsForDomainCallback { get; set; }
        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames) => GetUsersSettings(new[] { userSmtpAddress }, userSettingNames)[0];
        public GetUserSettingsResponseCollection GetUsersSettings(IEnumerable<string> userSmtpAddresses, params UserSettingName[] userSettingNames)
        {
            var exchange = EwsStandIn.Exchange;
            exchange.Authenticate(this, Url, Credentials);
            lock (exchange.Sync)
                return new GetUserSettingsResponseCollection(userSmtpAddresses.Select(a => exchange.Boxes.TryGetValue(a ?? "", out var box)
                    ? new GetUserSettingsResponse(a, AutodiscoverErrorCode.NoError, null, userSettingNames.Distinct().Select(n => new KeyValuePair<UserSettingName, object>(n, exchange.UserSetting(box, n))).Where(kv => kv.Value != null).ToDictionary(kv => kv.Key, kv => kv.Value))
                    : new GetUserSettingsResponse(a, AutodiscoverErrorCode.InvalidUser, "Invalid user: '" + a + "'", new Dictionary<UserSettingName, object>())));
        }
    }
}
