using System;
using System.Net.Http;
using Polly;
using Tallerel;
using Tallerel.Configuration;
using CalteRo.Internal;

namespace CalteRo
{
    /// <summary>
    /// The handler of EWS Service requests. It verifies if the request has not been obsolete or cancelled
    /// before processing it. Also, it handles transient service request issues, like throttling, 
	/// server busy notifications, or certificate validation failures that might occurs in some
	/// exchange servers.
    /// </summary>
    public class EnhancedExchangeServiceRequestExecutor : ExchangeServiceRequestExecutor
    {
        public EnhancedExchangeServiceRequestExecutor(EnhancedExchangeServiceWrapper service, IExchangeServiceRequestExecutionContext exchangeServiceRequestExecutionContext)
            : base(service, exchangeServiceRequestExecutionContext, DefaultEwsLogger.Instance)
        {
            InitialNumberOfRetries = 10;
        }
  
        /// <summary>
        /// Creates the ExchangeServiceThrottler object to manage concurrency.
        /// </summary>
        protected override ExchangeServiceThrottler CreateServiceThrottler(string id)
        {
            // Each throttler gets its own policy, read from configuration when the throttler for
            // that id is created.
            return new EnhancedExchangeServiceThrottler(id, GetRateLimitingPolicy(id));
            
        }

        private EwsServiceAccountRateLimitingPolicy GetRateLimitingPolicy(string id)
        {
            // Either setting falls back to the value in
            // EwsServiceAccountRateLimitingPolicy.Default when it is not configured.
            var result = new EwsServiceAccountRateLimitingPolicy
            {
                MaxServiceAccountConcurrency = AppConfiguration.GetSetting("EwsRateLimitingPolicy.MaxServiceAccountConcurrency", EwsServiceAccountRateLimitingPolicy.Default.MaxServiceAccountConcurrency),
                MaxTargetAccountConcurrency = AppConfiguration.GetSetting("EwsRateLimitingPolicy.MaxTargetAccountConcurrency", EwsServiceAccountRateLimitingPolicy.Default.MaxTargetAccountConcurrency),
            }.Freeze();

            Log.Info(UncategorizedLogEvents.Uncategorized_98, $"EWS rate limiting policy ({id}): [MaxServiceAccountConcurrency={result.MaxServiceAccountConcurrency}, MaxTargetAccountConcurrency{result.MaxTargetAccountConcurrency}]");
            return result;
        }

        /// <summary>
        /// Only the back-off delay differs from the base throttler; the id and policy pass straight
        /// through.
        /// </summary>
        private class EnhancedExchangeServiceThrottler : ExchangeServiceThrottler
        {
            public EnhancedExchangeServiceThrottler(string id, EwsServiceAccountRateLimitingPolicy rateLimitingPolicy) : base(id, rateLimitingPolicy)
            {
            
            }

            /// <summary>
            ///  The next request will be retried after an increasingly longer wait as retries continue.
            ///  This can be adjusted to match the delay(s) desired, or replaced with a different algorithm altogether.
            /// </summary>
            public override TimeSpan GetRetryBackOffDuration(int retryNumber)
            {
                // The delay grows by one second per retry: retry 3 waits 3000 ms, retry 45 waits
                // 45000 ms, and from retry 60 on every wait is 60000 ms.
                var totalDelayMilliseconds = retryNumber * 1000;
                // we want to wait longer if there is a server busy issue instead of retrying immediately and failing again
                if (totalDelayMilliseconds <= 0)
                {
                    // A retry number of zero or below gets the full 60-second wait rather than an
                    // immediate retry.
                    totalDelayMilliseconds = 60000;
                }

                // place maximum/minimum cap on delay if needed:
                totalDelayMilliseconds = Math.Min(totalDelayMilliseconds, 60000);

                return TimeSpan.FromMilliseconds(totalDelayMilliseconds);
            }
        }
    }
}
