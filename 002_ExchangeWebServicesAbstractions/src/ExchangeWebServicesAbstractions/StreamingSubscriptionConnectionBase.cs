/*
 * Abstract streaming-connection surface mirroring the EWS StreamingSubscriptionConnection:
 * subscriptions are added and removed, the connection is opened and closed, and events report
 * notifications, subscription errors and disconnects. Every member, event accessors included,
 * throws NotImplementedException unless overridden, so even attaching a handler fails on a type
 * that keeps the defaults.
 */
namespace ExchangeWebServicesAbstractions
{
    using Microsoft.Exchange.WebServices.Data;
    using System;
    using System.Collections.Generic;

    public abstract class StreamingSubscriptionConnectionBase : IDisposable
    {
        public virtual IEnumerable<StreamingSubscriptionBase> CurrentSubscriptions => throw new NotImplementedException();

        public virtual bool IsOpen => throw new NotImplementedException();

        /// <summary>
        /// These events reuse the native EWS delegate types, so handlers receive native senders and
        /// event arguments rather than wrappers.
        /// </summary>
        public virtual event StreamingSubscriptionConnection.NotificationEventDelegate OnNotificationEvent
        {
            add => throw new NotImplementedException();
            remove => throw new NotImplementedException();
        }
        public virtual event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnSubscriptionError
        {
            add => throw new NotImplementedException();
            remove => throw new NotImplementedException();
        }
        public virtual event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnDisconnect
        {
            add => throw new NotImplementedException();
            remove => throw new NotImplementedException();
        }

        public virtual void AddSubscription(StreamingSubscriptionBase subscription)
        {
            throw new NotImplementedException();
        }
        public virtual void RemoveSubscription(StreamingSubscriptionBase subscription)
        {
            throw new NotImplementedException();
        }
        public virtual void Open()
        {
            throw new NotImplementedException();
        }
        public virtual void Close()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Dispose also throws by default, so a derived type must override it before being used in
        /// a using block.
        /// </summary>
        public virtual void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
