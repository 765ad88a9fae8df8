/*
 * Base type for streaming subscriptions whose members all throw NotImplementedException until a
 * derived class overrides them, as StreamingSubscriptionWrapper does. BeginUnsubscribe and
 * EndUnsubscribe form one asynchronous pair.
 */
namespace ExchangeWebServicesAbstractions
{
    using System;

    public abstract class StreamingSubscriptionBase:SubscriptionBaseBase
    {
        public virtual ExchangeBaseService Service => throw new NotImplementedException();
        protected override bool UsesWatermark => throw new NotImplementedException();

        public virtual void Unsubscribe()
        {
            throw new NotImplementedException();
        }
        public virtual System.IAsyncResult BeginUnsubscribe(System.AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }
        public virtual void EndUnsubscribe(System.IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }
    }
}
