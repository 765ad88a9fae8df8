namespace CalteRo
{
    /// <summary>
    /// After Freeze is called, both setters silently ignore new values instead of throwing.
    /// </summary>
    public class EwsServiceAccountRateLimitingPolicy
    {
        private int _maxServiceAccountConcurrency;
        private int _maxTargetAccountConcurrency;
        private bool _isFrozen;

        /// <summary>
        /// Gets or sets the maximum number of requests that are allowed concurrently. This defines a global concurrency setting for a particular service account.
        /// </summary>
        public int MaxServiceAccountConcurrency
        {
            get
            {
                return this._maxServiceAccountConcurrency;
            }
            set
            {
                if (this._isFrozen) return;
                this._maxServiceAccountConcurrency = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of requests with a particular target account (impersonationService) that are allowed concurrently.
        /// </summary>
        public int MaxTargetAccountConcurrency
        {
            get
            {
                return this._maxTargetAccountConcurrency;
            }
            set
            {
                if (this._isFrozen) return;
                this._maxTargetAccountConcurrency = value;
            }
        }

        /// <summary>
        /// Shared default allows 20 concurrent requests per service account and 2 per target
        /// account. It is frozen so that no single holder can change it for everyone.
        /// </summary>
        public static EwsServiceAccountRateLimitingPolicy Default = new EwsServiceAccountRateLimitingPolicy
        {
            MaxServiceAccountConcurrency = 20,
            MaxTargetAccountConcurrency = 2
        }.Freeze();

        /// <summary>
        /// Freezing is one-way. Returns this so it can be chained after an initialiser.
        /// </summary>
        public EwsServiceAccountRateLimitingPolicy Freeze()
        {
            this._isFrozen = true;
            return this;
        }

        public EwsServiceAccountRateLimitingPolicy()
        {
        }
    }
}
