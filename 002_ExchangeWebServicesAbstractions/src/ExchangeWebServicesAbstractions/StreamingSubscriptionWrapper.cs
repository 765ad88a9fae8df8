/*
 * Wraps a native StreamingSubscription, forwarding its id, watermark and unsubscribe calls, and
 * pairs it with the ExchangeBaseService given at construction.
 */
namespace ExchangeWebServicesAbstractions
{
    using Microsoft.Exchange.WebServices.Data;
    using System;

    public class StreamingSubscriptionWrapper 
        : StreamingSubscriptionBase
    {
        /// <summary>
        /// Internal so the connection wrapper can unwrap it when adding or removing subscriptions.
        /// </summary>
        internal readonly StreamingSubscription Subscription;
        private readonly ExchangeBaseService _service;

        public StreamingSubscriptionWrapper(
            StreamingSubscription subscription,
            ExchangeBaseService service)
        {
            if (subscription == null)
            {
                throw new ArgumentNullException(nameof(subscription));
            }
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            Subscription = subscription;
            _service = service;
        }

        public override string Id => Subscription.Id;

        /// <summary>
        /// Returns the service supplied to the constructor, not the native subscription's own
        /// service.
        /// </summary>
        public override ExchangeBaseService Service => _service;

        public override string Watermark => Subscription.Watermark;

        protected override bool UsesWatermark => false;

        public override void Unsubscribe()
        {
            Subscription.Unsubscribe();
        }

        public override IAsyncResult BeginUnsubscribe(AsyncCallback callback, object state)
        {
            // The IAsyncResult comes straight from the native subscription and must be passed back
            // through EndUnsubscribe to finish the call.
            return Subscription.BeginUnsubscribe(callback, state);
        }
        public override void EndUnsubscribe(IAsyncResult asyncResult)
        {
            Subscription.EndUnsubscribe(asyncResult);
        }
    }
}
