/*
 * Paces and limits the EWS calls made to one endpoint and identity. ToThrottledAction wraps a call
 * so that it first waits the current backoff, then takes a slot from a per-target-user semaphore
 * when a user is impersonated, and a slot from a service-wide semaphore sized by the rate-limiting
 * policy. It then runs the call, resets the backoff on success, and releases the slots in a
 * finally block. It also counts the calls in flight and records the highest count seen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Threading;

namespace CalteRo
{
    public class ExchangeServiceThrottler
    {
        /// <summary>
        /// Two-level concurrency limit: one semaphore for the whole service account, plus one per
        /// impersonated target. With the default policy that means 20 calls in total and 2 per
        /// target.
        /// </summary>
        private class RateLimiter
        {
            private readonly EwsServiceAccountRateLimitingPolicy _policy;

            private readonly SemaphoreSlim _serviceAccountConcurrencySemaphore;
            private readonly Dictionary<string, SemaphoreSlim> _targetAccountConcurrencySemaphore;

            public RateLimiter(EwsServiceAccountRateLimitingPolicy policy)
            {
                this._policy = policy;
                this._targetAccountConcurrencySemaphore = new Dictionary<string, SemaphoreSlim>(StringComparer.OrdinalIgnoreCase);
                this._serviceAccountConcurrencySemaphore = new SemaphoreSlim(policy.MaxServiceAccountConcurrency, policy.MaxServiceAccountConcurrency);
            }

            /// <summary>
            /// The target slot is taken first, so a caller waiting on a busy target does not hold a
            /// service-wide slot while it waits.
            /// </summary>
            public void Wait(ImpersonatedUserId targetUser)
            {
                if (targetUser != null)
                {
                    this.GetTargetAccountSemaphore(targetUser.Id).Wait();
                }

                this._serviceAccountConcurrencySemaphore.Wait();
            }

            public void Release(ImpersonatedUserId targetUser)
            {
                if (targetUser != null)
                {
                    this.GetTargetAccountSemaphore(targetUser.Id).Release();
                }

                this._serviceAccountConcurrencySemaphore.Release();
            }

            /// <summary>
            /// Each target semaphore is created on first use under the lock, keyed
            /// case-insensitively and sized by MaxTargetAccountConcurrency. Entries are kept in the
            /// dictionary from then on.
            /// </summary>
            private SemaphoreSlim GetTargetAccountSemaphore(string targetSmtpAddress)
            {
                SemaphoreSlim semaphore;

                lock (this._targetAccountConcurrencySemaphore)
                {
                    if (!this._targetAccountConcurrencySemaphore.TryGetValue(targetSmtpAddress, out semaphore))
                    {
                        semaphore = new SemaphoreSlim(this._policy.MaxTargetAccountConcurrency, this._policy.MaxTargetAccountConcurrency);
                        this._targetAccountConcurrencySemaphore[targetSmtpAddress] = semaphore;
                    }
                }

                return semaphore;
            }
        }

        /// <summary>
        /// The wait applied before every call; Reset sets it to zero.
        /// </summary>
        private TimeSpan _backOffDuration;
        /// <summary>
        /// The value GetRetryBackOffDuration returns; Reset sets it to one second.
        /// </summary>
        private TimeSpan _retryBackOffDuration;
        private readonly RateLimiter _rateLimiter;
        private int _concurrentRequestCount;
        private int _maxConcurrentRequestCount;
        private ExchangeVersion? _exchangeVersion;

        public string Id { get; private set; }

        public ExchangeVersion? ExchangeVersion
        {
            get
            {
                return _exchangeVersion;
            }
            set
            {
                _exchangeVersion = value;
            }
        }

        public TimeSpan BackoffDuration => this._backOffDuration;

        public int ConcurrentRequestCount => _concurrentRequestCount;

        private static readonly TimeSpan DefaultRetryBackoffDuration = TimeSpan.FromSeconds(1);

        public ExchangeServiceThrottler(string id) : this(id, EwsServiceAccountRateLimitingPolicy.Default)
        {

        }

        /// <summary>
        /// Guards the in-flight and maximum counters, which many threads update at once.
        /// </summary>
        readonly object _statsLock = new object();

        public ExchangeServiceThrottler(string id, EwsServiceAccountRateLimitingPolicy rateLimitingPolicy)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (rateLimitingPolicy == null) throw new ArgumentNullException(nameof(rateLimitingPolicy));
            this.Id = id;
            this._rateLimiter = new RateLimiter(rateLimitingPolicy);

            // Sets both durations to their starting values before the throttler is first used.
            this.Reset();
        }

        /// <summary>
        /// Virtual; the default ignores retryNumber and returns the same duration for every retry.
        /// </summary>
        public virtual TimeSpan GetRetryBackOffDuration(int retryNumber)
        {
            return this._retryBackOffDuration;
        }

        public void Reset()
        {
            this._backOffDuration = TimeSpan.Zero;
            this._retryBackOffDuration = DefaultRetryBackoffDuration;
        }

        public Func<T> ToThrottledAction<T>(Func<T> action, ImpersonatedUserId userId)
        {
            return () =>
            {
                // The backoff is waited before any slot is taken, so a waiting call does not block
                // other callers' slots.
                Delay.Wait(this.BackoffDuration);

                try
                {
                    this._rateLimiter.Wait(userId);

                    // The counters are updated under the lock; each new maximum is also written to
                    // the console.
                    lock (this._statsLock)
                    {
                        this._concurrentRequestCount++;

                        if (this._concurrentRequestCount > this._maxConcurrentRequestCount)
                        {
                            this._maxConcurrentRequestCount = this._concurrentRequestCount;
                            Console.WriteLine("Max number of concurrent requests: " + this._maxConcurrentRequestCount);
                        }
                    }

                    var result = action.Invoke();
                    this.Reset();
                    return result;
                }
                finally
                {
                    // Runs on both success and exception, so the in-flight count and the semaphore
                    // slots are returned either way.
                    lock (this._statsLock)
                    {
                        this._concurrentRequestCount--;
                    }

                    this._rateLimiter.Release(userId);
                }
            };
        }
    }
}
