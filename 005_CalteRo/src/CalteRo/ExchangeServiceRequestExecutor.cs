/*
 * Runs EWS calls for derived classes through a throttler shared by every executor with the same
 * URL and service identifier. Execute wraps each call so the throttler applies backoff and
 * concurrency limits, then ExecuteInternal invokes it and handles failures. A version error, or a
 * connection-count error, switches the execution context to a service built for another Exchange
 * version and recurses. Other recoverable remote errors go to Retry, which backs off and
 * re-invokes the call a limited number of times. After every attempt, the finally block reports
 * the detected server version to the execution context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Collections;
using Tallerel.Configuration;
using Tallerel.Logging;
using Tallerel.Threading;

namespace CalteRo
{
    public abstract class ExchangeServiceRequestExecutor
    {
        /// <summary>
        /// This is static and read once from configuration; when true, each call's method name is
        /// logged before it runs.
        /// </summary>
        public static bool LogServiceCalls = AppConfiguration.GetSetting("DevelopmentMode", false);
        private readonly ExchangeBaseService _service;
        private readonly IExchangeServiceRequestExecutionContext _exchangeServiceRequestExecutionContext;
        private readonly ILogger _logger;
        private readonly ExchangeServiceThrottler _throttler;
        private ExchangeServerVersion _determinedServerVersion;
        /// <summary>
        /// Set to 5 in the constructor; this is how many further attempts Retry makes after the
        /// first recoverable failure.
        /// </summary>
        public int InitialNumberOfRetries { get; set; }
        /// <summary>
        /// This list belongs to each executor. Versions are only ever removed from it, so this
        /// executor will not switch back to a version it has already dropped.
        /// </summary>
        private readonly List<ExchangeVersion> _exchangeVersionsToRetry = ExchangeVersionHelper.AvailableVersions.ToList();
        /// <summary>
        /// Shared across all executors and guarded by a lock in GetServiceThrottler, so calls to
        /// the same endpoint and identity share one set of concurrency limits.
        /// </summary>
        private static readonly Dictionary<string, ExchangeServiceThrottler> Throttlers = new Dictionary<string, ExchangeServiceThrottler>();

        protected ExchangeServiceRequestExecutor(ExchangeBaseService service, IExchangeServiceRequestExecutionContext exchangeServiceRequestExecutionContext, ILogger logger)
        {
            this.InitialNumberOfRetries = 5;
            this._service = service;
            this._exchangeServiceRequestExecutionContext = exchangeServiceRequestExecutionContext;
            this._logger = logger;
            // Resolved once per executor; both Execute overloads wrap their calls with this same
            // throttler instance.
            this._throttler = this.GetServiceThrottler();
        }

        public void Execute(Action action)
        {

            // The Action is adapted to a Func returning 0 so both overloads share the generic
            // path. The logged method name is taken from the original delegate, not from this
            // wrapper.
            Func<int> throttledAction = this._throttler.ToThrottledAction(
                    () => { action.Invoke(); return 0; },
                    this._service.ImpersonatedUserId
                );

            ExecuteInternal(throttledAction, Utils.GetCalledMethodName(action));

        }

        public T Execute<T>(Func<T> action)
        {
            Func<T> throttledAction = this._throttler.ToThrottledAction(action, this._service.ImpersonatedUserId);
            return ExecuteInternal(throttledAction, Utils.GetCalledMethodName<T>(action));
        }

        private T ExecuteInternal<T>(Func<T> action, string calledMethodName)
        {
            if (LogServiceCalls)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_114,$"Executing: {calledMethodName}");
            }


            T value;

            bool succeeded = false;
            // The URL is captured before the call so that the finally block can record the
            // endpoint even when the call throws.
            string serverUrl = this._service.Url.AbsoluteUri;
            var requestId = Guid.NewGuid();

            try
            {
                value = action.Invoke();
                // A success restores the throttler's default backoff durations.
                this._throttler.Reset();
                succeeded = true;
                return value;
            }
            catch (ServiceVersionException)
            {
                // Example: with versions [A, B, C] left and B requested, B is removed, then A is
                // taken and removed, leaving [C]. The context is switched to a service for A and
                // the same throttled action runs again. Once the list is empty, the version error
                // is rethrown.
                this._exchangeVersionsToRetry.Remove(this._service.RequestedServerVersion);
                if (this._exchangeVersionsToRetry.Count == 0)
                {
                    throw;
                }

                var exchangeVersion = this._exchangeVersionsToRetry.First();
                this._exchangeVersionsToRetry.Remove(exchangeVersion);
                var versionedExchangeService = this.GetVersionedExchangeService(exchangeVersion);
                this._exchangeServiceRequestExecutionContext.UpdateExchangeService(versionedExchangeService);
                return this.ExecuteInternal(action, calledMethodName);
            }
            catch (ServiceRemoteException serviceRemoteException)
            {
                // A time-zone error under 2007 SP1 gives derived classes a chance to adjust and
                // ask for a retry. The base hook declines, so the error then goes through the
                // recoverability checks below.
                if (serviceRemoteException.IsServiceError(ServiceError.ErrorTimeZone) && this._service.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1)
                {
                    this.OnUnsupportedTimeZone(out var shouldRetry);
                    if (shouldRetry)
                    {
                        return this.ExecuteInternal(action, calledMethodName);
                    }
                }

                if (serviceRemoteException.IsPotentiallyRecoverable())
                {
                    if (serviceRemoteException.IsServiceError(ServiceError.ErrorExceededConnectionCount))
                    {
                        // Only versions lower than the requested one are candidates here. Example:
                        // if B is requested and [A, C] remain with A lower than B, the executor
                        // switches to A. If no lower version remains, the error is rethrown.
                        var compatibleExchangeVersions = this._exchangeVersionsToRetry.Where(v => v < this._service.RequestedServerVersion).ToList();
                        if (compatibleExchangeVersions.Count == 0)
                        {
                            throw;
                        }

                        // Stored so that the finally block, and later calls on this executor,
                        // prefer this version over reading ServerInfo again.
                        this._determinedServerVersion = this.ObtainExchangeVersionFromServerResponse();
                        this._exchangeVersionsToRetry.Remove(compatibleExchangeVersions.First());
                        var versionedExchangeService = this.GetVersionedExchangeService(compatibleExchangeVersions.First());
                        this._exchangeServiceRequestExecutionContext.UpdateExchangeService(versionedExchangeService);
                        return this.ExecuteInternal(action, calledMethodName);
                    }

                    // When Retry succeeds, value holds its result. Control then leaves the catch,
                    // runs the finally block, and reaches the final return.
                    if (!this.Retry(requestId, action, calledMethodName, serviceRemoteException, out value))
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }

            }
            catch (Exception exception)
            {
                // A rethrow from one of the earlier catch clauses does not reach this clause. Only
                // exceptions other than ServiceVersionException and ServiceRemoteException are
                // logged here.
                this.LogError(requestId, calledMethodName, exception);
                throw;
            }
            finally
            {
                // Post processing

                ExchangeServerVersion serverVersion = this._determinedServerVersion ?? this.ObtainExchangeVersionFromServerResponse();
                // A successful call with no version information reports the requested version as
                // the determined one. The endpoint debug line is written only when
                // ServerEndpoints.Add reports the URL as new.
                if (serverVersion == null && succeeded)
                {
                    if (ServerEndpoints.Add(serverUrl))
                    {
                        this._logger.Debug(this, $"Server version for endpoint {serverUrl} could not be detected from succssful server response. The request was made with RequestedServerVersion {this._service.RequestedServerVersion}.");
                    }

                    this.OnExchangeVersionDetermined(this._service.RequestedServerVersion);
                }

                // A known server version is reported by its API version, whether or not the call
                // succeeded.
                if (serverVersion != null)
                {
                    if (ServerEndpoints.Add(serverUrl))
                    {
                        this._logger.Debug(this, $"Server version of endpoint {serverUrl}: {serverVersion}");
                    }

                    this.OnExchangeVersionDetermined(serverVersion.ApiVersion);
                }
            }

            // Reached only when Retry has succeeded and filled value.
            return value;
        }

        protected string GetLastResponse()
        {
            return this._exchangeServiceRequestExecutionContext.GetLastResponse();
        }

        private void OnExchangeVersionDetermined(ExchangeVersion version)
        {
            this._exchangeServiceRequestExecutionContext.OnExchangeVersionDetermined(version);
        }

        /// <summary>
        /// Hook for derived classes to react to an unsupported time zone; setting shouldRetry to
        /// true makes ExecuteInternal run the call again.
        /// </summary>
        protected virtual void OnUnsupportedTimeZone(out bool shouldRetry)
        {
            shouldRetry = false;
        }

        private string GetContext()
        {
            return this._exchangeServiceRequestExecutionContext.GetContext();
        }

        private static readonly ConcurrentHashSet<string> ServerEndpoints = new ConcurrentHashSet<string>();

        /// <summary>
        /// Each pass waits the backoff and then re-invokes the action. Example: with
        /// InitialNumberOfRetries 5, currentRetry runs from 1 to 5. Returns false once all attempts
        /// end in recoverable errors, and rethrows any other error.
        /// </summary>
        private bool Retry<T>(Guid requestId, Func<T> action, string calledMethodName, ServiceRemoteException initialException, out T value)
        {
            int numberOfRetries = this.InitialNumberOfRetries;
            while (numberOfRetries > 0)
            {
                var currentRetry = this.InitialNumberOfRetries - numberOfRetries + 1;
                var backOffDuration = this.GetRetryBackoffDuration(currentRetry);

                this.LogDebug(requestId, calledMethodName, $"Encountered a temporary error condition on the server: {initialException.GetErrorDescription()} ({initialException.Message}). Performing retry #{currentRetry} in {backOffDuration.TotalMilliseconds} milliseconds...");
                numberOfRetries--;
                // The wait comes before each attempt, including the first retry, so the server
                // gets time to recover.
                Delay.Wait(backOffDuration);

                try
                {
                    this.LogDebug(requestId, calledMethodName, $"Performing retry #{currentRetry}...");
                    value = action();
                    this.LogDebug(requestId, calledMethodName, "Retry succeeded!");
                    return true;
                }
                catch (ServiceRemoteException serviceRemoteException)
                {
                    // A recoverable error keeps the loop going and becomes the exception described
                    // in the next retry's log line.
                    if (!serviceRemoteException.IsPotentiallyRecoverable())
                    {
                        this.LogDebug(requestId, calledMethodName, $"Encountered error {serviceRemoteException.GetErrorDescription()} while retrying. {serviceRemoteException.Message}. {this.GetFormattedLastResponseMessageFor(serviceRemoteException)}");
                        throw;
                    }

                    initialException = serviceRemoteException;
                }
                catch (Exception exception)
                {
                    this.LogError(requestId, calledMethodName, "Encountered error while retrying.", exception);
                    throw;
                }
            }

            this.LogDebug(requestId, calledMethodName, "Retrying request did not succeed.");
            // The caller treats false as failure and rethrows the original exception, so this
            // default value is not returned.
            value = default(T);

            return false;
        }

        private void LogDebug(Guid requestId, string calledMethodName, string message)
        {
            // Produces "context|url|requestId|method|message". The context part and the URL part
            // are left out when they are empty or disabled.
            var logMessage = $"{this.GetFormattedContext()}{(this._logger.LogServiceUrl ? this._service.Url.AbsoluteUri + "|" : "")}{requestId}|{calledMethodName}|{message}";
            this._logger.Debug(this, logMessage);
        }

        private void LogError(Guid requestId, string calledMethodName, Exception exception)
        {
            this.LogError(requestId, calledMethodName, null, exception);
        }

        private void LogError(Guid requestId, string calledMethodName, string message, Exception exception)
        {
            string messageSection = "";
            if (!string.IsNullOrEmpty(message))
            {
                messageSection = $"{message}|";
            }

            var logMessage = $"{this.GetFormattedContext()}{(this._logger.LogServiceUrl ? this._service.Url.AbsoluteUri + "|" : "")}{requestId}|{calledMethodName}|{messageSection}{exception.GetType().Name}|{exception.Message}. {this.GetFormattedLastResponseMessageFor(exception)}";
            this._logger.Error(this, logMessage, exception);
        }

        /// <summary>
        /// The separator is added only for a non-empty context, so an absent context adds nothing
        /// to the log line.
        /// </summary>
        private string GetFormattedContext()
        {
            var context = this.GetContext() ?? string.Empty;
            if (!string.IsNullOrEmpty(context))
            {
                context = context + "|";
            }

            return context;
        }

        /// <summary>
        /// The last raw EWS response is appended only for ServiceResponseException; other
        /// exceptions add nothing.
        /// </summary>
        private string GetFormattedLastResponseMessageFor(Exception ex)
        {
            if (ex is ServiceResponseException)
            {
                return "EWS response: " + this.GetLastResponse();
            }

            return "";
        }

        /// <summary>
        /// Returns null when the service has no ServerInfo. Otherwise the version is read from that
        /// server information.
        /// </summary>
        private ExchangeServerVersion ObtainExchangeVersionFromServerResponse()
        {
            if (this._service.ServerInfo == null)
            {
                return null;
            }

            return this._service.ServerInfo.GetExchangeServerVersion(this._logger);
        }

        /// <summary>
        /// Builds a service for the given version with the same time zone, then copies the current
        /// service's other properties onto it.
        /// </summary>
        private ExchangeService GetVersionedExchangeService(ExchangeVersion exchangeVersion)
        {
            var versionedExchangeService = new ExchangeService(exchangeVersion, this._service.TimeZone);
            this._service.CopyPropertiesTo(versionedExchangeService);
            return versionedExchangeService;
        }

        /// <summary>
        /// By default this asks the shared throttler, which after Reset returns its fixed retry
        /// backoff whatever the retry number.
        /// </summary>
        protected virtual TimeSpan GetRetryBackoffDuration(int retryNumber)
        {
            return this.GetServiceThrottler().GetRetryBackOffDuration(retryNumber);
        }

        /// <summary>
        /// Derived executors can override this to supply their own throttler. It is called only
        /// when no throttler exists yet for the key.
        /// </summary>
        protected virtual ExchangeServiceThrottler CreateServiceThrottler(string key)
        {
            return new ExchangeServiceThrottler(key);
        }

        private ExchangeServiceThrottler GetServiceThrottler()
        {
            var url = this._service.Url.AbsoluteUri;
            var serviceIdentifier = this._service.GetServiceIdentifier() ?? string.Empty;
            // Example: URL "X" with a null identifier gives the key "x|". Lowercasing makes URLs
            // that differ only in case share one throttler.
            var key = (url + "|" + serviceIdentifier).ToLower();
            lock (Throttlers)
            {
                ExchangeServiceThrottler throttler;
                if (!Throttlers.TryGetValue(key, out throttler))
                {
                    throttler = this.CreateServiceThrottler(key);
                    Throttlers[key] = throttler;
                }

                return throttler;
            }
        }
    }
}
