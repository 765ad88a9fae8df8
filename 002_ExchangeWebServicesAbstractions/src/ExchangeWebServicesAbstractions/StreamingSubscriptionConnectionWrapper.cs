/*
 * Adapts a native StreamingSubscriptionConnection to StreamingSubscriptionConnectionBase by
 * forwarding each call and event accessor. Subscriptions are wrapped on the way out and unwrapped
 * on the way in: CurrentSubscriptions wraps native ones, and AddSubscription and
 * RemoveSubscription unwrap them. A wrapper read from CurrentSubscriptions can therefore be passed
 * back to RemoveSubscription.
 */
namespace ExchangeWebServicesAbstractions
{
    using Microsoft.Exchange.WebServices.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class StreamingSubscriptionConnectionWrapper 
        : StreamingSubscriptionConnectionBase
    {
        /// <summary>
        /// Protected so derived wrappers can reach the native connection directly.
        /// </summary>
        protected readonly StreamingSubscriptionConnection _connection;
        private readonly ExchangeBaseService _service;

        public override IEnumerable<StreamingSubscriptionBase> CurrentSubscriptions =>
            _connection.CurrentSubscriptions.Select(x => new StreamingSubscriptionWrapper(x, _service));

        public override bool IsOpen => _connection.IsOpen;

        public override event StreamingSubscriptionConnection.NotificationEventDelegate OnNotificationEvent
        {
            // Handlers attach to the native connection itself, and removal works because the same
            // delegate instance is passed through.
            add { _connection.OnNotificationEvent += value; }
            remove { _connection.OnNotificationEvent -= value; }
        }
        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnSubscriptionError
        {
            add { _connection.OnSubscriptionError += value; }
            remove { _connection.OnSubscriptionError -= value; }
        }
        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnDisconnect
        {
            add { _connection.OnDisconnect += value; }
            remove { _connection.OnDisconnect -= value; }
        }

        public StreamingSubscriptionConnectionWrapper(StreamingSubscriptionConnection connection, ExchangeBaseService service)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            _connection = connection;
            _service = service;
        }

        public override void AddSubscription(StreamingSubscriptionBase subscription)
        {
            // Only StreamingSubscriptionWrapper instances are accepted; any other
            // StreamingSubscriptionBase fails this cast with InvalidCastException.
            var wrapper = (StreamingSubscriptionWrapper)subscription;
            _connection.AddSubscription(wrapper.Subscription);
        }

        public override void RemoveSubscription(StreamingSubscriptionBase subscription)
        {
            var wrapper = (StreamingSubscriptionWrapper)subscription;
            _connection.RemoveSubscription(wrapper.Subscription);
        }

        public override void Open()
        {
            _connection.Open();
        }

        public override void Close()
        {
            _connection.Close();
        }

        public override void Dispose()
        {
            _connection.Dispose();
        }
    }
}
