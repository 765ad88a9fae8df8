/*
 * Runs autodiscover calls through a Polly retry policy, and retries once more when the server
 * reports a bad requested version. Only AutodiscoverResponseExceptions that report themselves as
 * potentially recoverable are retried, with exponentially growing waits, and each retry is logged
 * with a per-call request id and the called method's name. Outside the policy, an InvalidRequest
 * error about the RequestedServerVersion header makes the wrapped service switch to the API
 * version the server reports, and the call is run again. Any other failure is rethrown unchanged.
 */
using System;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Polly;
using CalteRo.Ews;

// ReSharper disable once CheckNamespace
namespace CalteRo
{
    public class AutodiscoverServiceRequestExecutor
    {
        private readonly EnhancedAutodiscoverServiceWrapper _service;
        private readonly ILogger _logger;

        /// <summary>
        /// Read when Execute builds its policy, so a change applies to later calls.
        /// </summary>
        public int InitialNumberOfRetries { get; set; }

        public AutodiscoverServiceRequestExecutor(EnhancedAutodiscoverServiceWrapper service)
            : this(service, DefaultEwsLogger.Instance) { }

        public AutodiscoverServiceRequestExecutor(EnhancedAutodiscoverServiceWrapper service, ILogger logger)
        {
            _service = service;
            _logger = logger;

            InitialNumberOfRetries = 5;
        }

        /// <summary>
        /// Adapts a void action to the generic path; the 0 result is discarded.
        /// </summary>
        public void Execute(Action action)
        {
            Execute(() =>
            {
                action();
                return 0;
            });
        }

        public T Execute<T>(Func<T> action)
        {
            var requestId = Guid.NewGuid();
            var calledMethodName = Utils.GetCalledMethodName(action);
            // Polly numbers attempts from 1, so with 5 retries the waits are 2, 4, 8, 16 and 32
            // seconds, 62 in total, before the exception escapes.
            var policy = Policy
                .Handle<ServiceRemoteException>(excep =>
                        excep is AutodiscoverResponseException autodiscoverException && autodiscoverException.IsPotentiallyRecoverable())
                .WaitAndRetry(InitialNumberOfRetries,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                    (exception, timeSpan, context) =>
                    {
                        LogDebug(requestId, calledMethodName,
                            $"Encountered a temporary error condition on the server: {GetErrorDescription(exception)} ({exception.Message}). Performing retry in {timeSpan.TotalMilliseconds} milliseconds...");
                    });

            // Repeats only after the service version has been changed; every other path returns or
            // rethrows.
            while (true)
            {
                try
                {
                    return policy.Execute(action);
                }
                catch (AutodiscoverResponseException autodiscoverEx)
                {
                    // Matched on the exact message text, so a differently worded server message is
                    // simply rethrown.
                    if (autodiscoverEx.ErrorCode == AutodiscoverErrorCode.InvalidRequest
                        && autodiscoverEx.Message == "The RequestedServerVersion header is missing or invalid.")
                    {
                        if (_service.ServerInfo != null)
                        {
                            var serverInfo = _service.ServerInfo.GetExchangeServerVersion();
                            // When the versions already match, switching would not help, so the
                            // exception falls through to the rethrow.
                            if (_service.RequestedServerVersion != serverInfo.ApiVersion)
                            {
                                _service.UpdateExchangeVersion(serverInfo.ApiVersion);
                                continue;
                            }
                        }
                    }
                    throw;
                }
            }
        }

        private static string GetErrorDescription(Exception exception)
        {
            if (exception is ServiceRemoteException serviceException)
                return serviceException.GetErrorDescription();
            return string.Empty;
        }

        private void LogDebug(Guid requestId, string calledMethodName, string message)
        {
            // The service URL is prefixed only when the logger asks for it.
            var extendedLogging = _logger.LogServiceUrl ? _service.Url.AbsoluteUri + "|" : "";
            var extendedMessage = $"{extendedLogging}{requestId}|{calledMethodName}|{message}";
            _logger.Debug(this, extendedMessage);
        }
    }
}
