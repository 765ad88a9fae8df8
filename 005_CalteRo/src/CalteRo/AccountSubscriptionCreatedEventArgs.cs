/*
 * Event data that pairs an ExchangeAccount with the StreamingSubscriptionInfo created for it; both
 * values are set once in the constructor, without null checks, and cannot change afterwards.
 */
namespace CalteRo
{
    using System;

    public class AccountSubscriptionCreatedEventArgs : EventArgs
    {
        public ExchangeAccount Account { get; private set; }
        public StreamingSubscriptionInfo SubscriptionInfo { get; private set; }

        public AccountSubscriptionCreatedEventArgs(ExchangeAccount account, StreamingSubscriptionInfo subscriptionInfo)
        {
            Account = account;
            SubscriptionInfo = subscriptionInfo;
        }
    }
}
