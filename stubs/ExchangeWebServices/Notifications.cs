// Stand-in for the EWS Managed API streaming notifications (subscriptions, connections, events), fed by changes in the in-memory Exchange.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Exchange.WebServices;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class SubscriptionBase
    {
        private string id;
        private string watermark;
        internal SubscriptionBase(ExchangeService service) { Service = service; }
        internal ExchangeService Service { get; }
        public string Id { get => id; internal set => id = value; }
        public string Watermark { get => watermark; internal set => watermark = value; }
    }

    public sealed class StreamingSubscription : SubscriptionBase
    {
        internal StreamingSubscription(ExchangeService service) : base(service) { }
        public void Unsubscribe() => Service.Unsubscribe(this);
        public IAsyncResult BeginUnsubscribe(AsyncCallback callback, object state) { Action a = Unsubscribe; return a.BeginInvoke(callback, state); }
        /// <summary>
        /// EndUnsubscribe ignores its argument and returns at once in this stub, so an exception
        /// from the queued Unsubscribe is not rethrown here; the EWS Managed API ends the request
        /// and rethrows its failure.
        /// </summary>
        public void EndUnsubscribe(IAsyncResult asyncResult) { }
    }

    public abstract class NotificationEvent
    {
        internal NotificationEvent(EventType eventType, DateTime timeStamp) { EventType = eventType; TimeStamp = timeStamp; }
        public EventType EventType { get; }
        public DateTime TimeStamp { get; }
        public FolderId ParentFolderId { get; internal set; }
    }

    public sealed class ItemEvent : NotificationEvent
    {
        internal ItemEvent(EventType eventType, DateTime timeStamp, ItemId itemId, ItemId oldItemId) : base(eventType, timeStamp) { ItemId = itemId; OldItemId = oldItemId; }
        public ItemId ItemId { get; }
        public ItemId OldItemId { get; }
    }

    public sealed class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(StreamingSubscription subscription, IEnumerable<NotificationEvent> events) { Subscription = subscription; Events = events.ToList(); }
        public StreamingSubscription Subscription { get; }
        public IEnumerable<NotificationEvent> Events { get; }
    }

    public sealed class SubscriptionErrorEventArgs : EventArgs
    {
        internal SubscriptionErrorEventArgs(StreamingSubscription subscription, Exception exception) { Subscription = subscription; Exception = exception; }
        public StreamingSubscription Subscription { get; }
        public Exception Exception { get; }
    }

    public sealed class StreamingSubscriptionConnection : IDisposable
    {
        public delegate void NotificationEventDelegate(object sender, NotificationEventArgs args);
        public delegate void SubscriptionErrorDelegate(object sender, SubscriptionErrorEventArgs args);
        private readonly ExchangeService _service;
        private readonly int _lifetime;
        private readonly List<StreamingSubscription> _subscriptions = new List<StreamingSubscription>();
        private Timer _timer;
        /// <summary>
        /// The lifetime is not range-checked here; the EWS Managed API throws
        /// ArgumentOutOfRangeException for a lifetime outside 1 to 30 minutes.
        /// </summary>
        public StreamingSubscriptionConnection(ExchangeService service, int lifetime) { _service = service ?? throw new ArgumentNullException(nameof(service)); _lifetime = lifetime; }
        public event NotificationEventDelegate OnNotificationEvent;
        public event SubscriptionErrorDelegate OnSubscriptionError;
        public event SubscriptionErrorDelegate OnDisconnect;
        public IEnumerable<StreamingSubscription> CurrentSubscriptions { get { lock (_subscriptions) return _subscriptions.ToList(); } }
        public bool IsOpen { get; private set; }
        /// <summary>
        /// This stub adds to an open connection and stores duplicates; the EWS Managed API throws
        /// when the connection is open and keeps one entry per subscription id.
        /// </summary>
        public void AddSubscription(StreamingSubscription subscription) { lock (_subscriptions) _subscriptions.Add(subscription); }
        public void RemoveSubscription(StreamingSubscription subscription) { lock (_subscriptions) _subscriptions.Remove(subscription); }
        public void Open()
        {
            if (IsOpen) throw new ServiceLocalException("The connection has already opened.");
            if (CurrentSubscriptions.Count() == 0) throw new ServiceLocalException("You must add at least one subscription to this connection before it can be opened.");
            _service.CheckConnection();
            IsOpen = true;
            EwsStandIn.Exchange.Connect(this);
            _timer = new Timer(_ => Disconnect(null), null, TimeSpan.FromMinutes(_lifetime), System.Threading.Timeout.InfiniteTimeSpan);
            foreach (var s in CurrentSubscriptions.Where(s => !EwsStandIn.Exchange.HasSubscription(s.Id)))
                Raise(() => OnSubscriptionError?.Invoke(this, new SubscriptionErrorEventArgs(s, ExchangeService.SubscriptionNotFound())));
        }
        public void Close() => Disconnect(null);
        public void Dispose() { if (IsOpen) Close(); }
        internal void Deliver(string subscriptionId, IList<NotificationEvent> events)
        {
            var subscription = CurrentSubscriptions.FirstOrDefault(s => s.Id == subscriptionId);
            if (subscription != null && IsOpen) Raise(() => OnNotificationEvent?.Invoke(this, new NotificationEventArgs(subscription, events)));
        }
        private void Disconnect(Exception exception)
        {
            if (!IsOpen) return;
            IsOpen = false;
            _timer?.Dispose();
            EwsStandIn.Exchange.Disconnect(this);
            Raise(() => OnDisconnect?.Invoke(this, new SubscriptionErrorEventArgs(null, exception)));
        }
        private static void Raise(Action a) => ThreadPool.QueueUserWorkItem(_ => a());
    }
}
