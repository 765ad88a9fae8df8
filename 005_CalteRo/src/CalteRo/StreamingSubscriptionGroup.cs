/*
 * Keeps Exchange streaming calendar notifications for a set of accounts, split into batches of at
 * most 200 accounts that each own one streaming connection anchored on a single mailbox. Partition
 * sorts accounts and buckets them by the grouping key the info provider returns. AddUser fills the
 * first batch with room or starts a new one, and Subscribe blocks until every batch has finished
 * its first connection attempt. Each batch creates or reuses per-account subscriptions, opens its
 * connection, retries on a timer and rebuilds itself after errors or disconnects. Batches report
 * back through private group methods that raise the public events, and the group's _batches list
 * is the monitor that both group members and the batch failure callback lock.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Logging;
using Tallerel.Threading;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using static Tallerel.Log;
using XService = Microsoft.Exchange.WebServices.Data.ExchangeService;

namespace CalteRo
{
    /// <summary>
    /// Instances come either from Partition, which sets GroupId to the shared grouping key, or from
    /// the constructor alone, which assigns a random GUID. Once Dispose runs, or the last batch is
    /// dropped after failures, AddUser and Subscribe throw ObjectDisposedException.
    /// </summary>
    public class StreamingSubscriptionGroup : IDisposable
    {
        public string GroupId { get; set; }

        public static readonly string CatchAllGroupName = "CATCH_ALL_GROUP";

        /// <summary>
        /// Batches in creation order. The list is also the monitor that group members lock before
        /// reading or changing batches, and its order decides which batch AddUser fills and which
        /// user becomes the anchor.
        /// </summary>
        private readonly List<StreamingSubscriptionBatch> _batches = new List<StreamingSubscriptionBatch>();

        private readonly Func<ExchangeBaseService> _serviceFactory;
        private readonly IStreamingSubscriptionInfoProvider _subscriptionInfoProvider;
        private Task _subscribeTask;
        /// <summary>
        /// Counter behind the batch numbers shown in log text as GroupId[#n]; Interlocked.Increment
        /// from zero gives the first batch the number 1.
        /// </summary>
        private int _internalBatchIdGenerator;



        public StreamingSubscriptionGroup(Func<ExchangeBaseService> serviceFactory, IStreamingSubscriptionInfoProvider subscriptionInfoProvider)
        {
            if (serviceFactory == null) throw new ArgumentNullException(nameof(serviceFactory));
            if (subscriptionInfoProvider == null) throw new ArgumentNullException(nameof(subscriptionInfoProvider));

            _serviceFactory = serviceFactory;
            _subscriptionInfoProvider = subscriptionInfoProvider;

            // Random default; Partition overwrites it through an object initializer with the
            // grouping key.
            GroupId = Guid.NewGuid().ToString();
        }

        public event EventHandler<CalendarItemsChangedEventArgs> CalendarItemsChanged;

        public event EventHandler<CalendarItemIdChangedEventArgs> CalendarItemIdChanged;

        public event EventHandler<AccountSubscriptionCreatedEventArgs> AccountSubscriptionCreated;

        public event EventHandler<AccountSubscriptionFailedEventArgs> AccountSubscriptionFailed;

        /// <summary>
        /// Mailbox used to impersonate and anchor batch connections: the first user of the first
        /// batch that has users, so it follows insertion order and is shared by every batch in the
        /// group. First throws InvalidOperationException when no batch has a user.
        /// </summary>
        private string AnchorSmtpAddress
        {
            get
            {
                lock (_batches)
                {
                    return _batches.First(b =>
                    {
                        return b.Users.Count > 0;
                    }).Users.First().SmtpAddress;
                }
            }
        }

        public int UserCount
        {
            get
            {
                lock (_batches)
                {
                    return _batches.Sum(b =>
                    {
                        return b.Users.Count;
                    });
                }
            }
        }

        public IReadOnlyList<ExchangeAccount> Accounts
        {
            get
            {
                lock (_batches)
                {
                    return _batches.SelectMany(x => x.Users).ToReadOnly();
                }
            }
        }

        /// <summary>
        /// True both for a fresh group and for one whose batches have all lost their users.
        /// </summary>
        public bool IsEmpty => UserCount == 0;

        public bool IsDisposed { get; private set; }



        /// <summary>
        /// Example: with three batches where two are open and one is not, neither All check passes
        /// and PartiallyConnected is returned. A group with no batches counts as NotConnected.
        /// </summary>
        public StreamingSubscriptionConnectionStatus ConnectionStatus
        {
            get
            {
                lock (_batches)
                {
                    if (_batches.Count == 0)
                    {
                        return StreamingSubscriptionConnectionStatus.NotConnected;
                    }

                    if (_batches.All(b => b.IsConnected))
                    {
                        return StreamingSubscriptionConnectionStatus.Connected;
                    }
                    else if (_batches.All(b => b.IsConnected == false))
                    {
                        return StreamingSubscriptionConnectionStatus.NotConnected;
                    }
                    else
                    {
                        return StreamingSubscriptionConnectionStatus.PartiallyConnected;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without any change when an account with the same SMTP address is already
        /// in some batch. Example with capacity 200: adding 401 distinct users leaves batches of
        /// 200, 200 and 1, because a new batch is made only when every existing one is full.
        /// </summary>
        public bool AddUser(ExchangeAccount user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));

            if (Contains(user)) return false;

            StreamingSubscriptionBatch batch;
            lock (_batches)
            {
                if (IsDisposed) throw new ObjectDisposedException(GroupId);

                if (_batches.Count == 0 || _batches.All(b => b.IsFull))
                {
                    var id = Interlocked.Increment(ref _internalBatchIdGenerator);
                    batch = new StreamingSubscriptionBatch(this, id);

                    _batches.Add(batch);
                }
                else
                {
                    batch = _batches.First(b => !b.IsFull);
                }
            }

            // Called after the group lock is released. When the batch is already connected, this
            // rebuilds its whole connection, which contacts the server.
            batch.AddUser(user);
            return true;
        }

        /// <summary>
        /// Unknown users are ignored. A batch disposes itself when it loses its last user, and the
        /// group then drops it from the list so AddUser cannot pick a disposed batch.
        /// </summary>
        public void RemoveUser(ExchangeAccount user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));

            lock (_batches)
            {
                StreamingSubscriptionBatch batch = new List<StreamingSubscriptionBatch>(_batches).SingleOrDefault(b => b.Contains(user));
                if (batch != null)
                {
                    batch.RemoveUser(user);
                    if (batch.Users.Count == 0)
                    {
                        _batches.Remove(batch);
                    }
                }
            }
        }

        /// <summary>
        /// Each batch's task ends true when its connection reports success, and false when opening
        /// fails or the batch is disposed. _subscribeTask is assigned only here and never cleared,
        /// so a group can be subscribed once; a second call throws even after the first has
        /// finished.
        /// </summary>
        public void Subscribe()
        {
            if (IsDisposed) throw new ObjectDisposedException(GroupId);

            lock (_batches)
            {
                if (IsEmpty) throw new InvalidOperationException("Cannot subscribe to empty group");
                if (_subscribeTask != null) throw new InvalidOperationException("The group is already being subscribed to.");
                _subscribeTask = PerformSubscribe();
            }
            // The wait happens outside the lock, so batch callbacks on other threads that take the
            // group lock, such as failure handling, can still run while the caller waits.
            _subscribeTask.Wait();
        }

        /// <summary>
        /// Calls every batch's Subscribe over a copied list. Each call does its connection work
        /// synchronously before returning its task, so most of that work happens while the group
        /// lock is held.
        /// </summary>
        private Task PerformSubscribe()
        {
            lock (_batches)
            {
                var tasks = new List<StreamingSubscriptionBatch>(_batches).Select(x => x.Subscribe());
                return Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Reads a copy of the batch list without taking the group lock. Accounts match by exact
        /// SMTP address string.
        /// </summary>
        public bool Contains(ExchangeAccount user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            return new List<StreamingSubscriptionBatch>(_batches).Any(b => b.Contains(user));
        }

        /// <summary>
        /// Idempotent: a second call returns at once. Each batch stops its retry timer and closes
        /// its connection before the list is cleared.
        /// </summary>
        public void Dispose()
        {
            lock (_batches)
            {
                if (IsDisposed) return;
                foreach (var batch in _batches)
                {
                    batch.Dispose();
                }
                _batches.Clear();
                IsDisposed = true;
            }
        }


        /// <summary>
        /// Invoked from the action that a batch schedules on the account's Debouncer, not directly
        /// from the notification.
        /// </summary>
        private void OnCalendarItemChanged(ExchangeAccount user)
        {
            CalendarItemsChanged?.Invoke(this, new CalendarItemsChangedEventArgs { Account = user });
        }

        /// <summary>
        /// Carries both IDs, so listeners can map an item they already know to its new ID after a
        /// Moved event.
        /// </summary>
        private void OnCalendarItemIdChanged(ItemId itemId, ItemId oldItemId)
        {
            CalendarItemIdChanged?.Invoke(this, new CalendarItemIdChangedEventArgs { ItemId = itemId, OldItemId = oldItemId });
        }

        /// <summary>
        /// The info passed to listeners pairs this group's GroupId with the new subscription ID.
        /// AddUser and Partition later read SubscriptionId and SubscriptionGroup back from the
        /// provider.
        /// </summary>
        private void OnAccountSubscriptionSucceeded(ExchangeAccount account, string subscriptionId)
        {
            AccountSubscriptionCreated?.Invoke(this, new AccountSubscriptionCreatedEventArgs(
                account, new StreamingSubscriptionInfo { SubscriptionGroup = this.GroupId, SubscriptionId = subscriptionId }));
        }


        /// <summary>
        /// Called by a batch after it has already removed the account. A batch left with no users
        /// is dropped; if the whole group is then empty, it is flagged disposed without disposing
        /// batches, so later AddUser and Subscribe calls throw. The event is raised outside the
        /// lock.
        /// </summary>
        private void OnAccountSubscriptionFailed(StreamingSubscriptionBatch batch, AccountSubscriptionFailedEventArgs eventArgs)
        {
            lock (_batches)
            {
                if (batch.Users.Count == 0)
                {
                    _batches.Remove(batch);
                    if (IsEmpty) IsDisposed = true;
                }
            }
            AccountSubscriptionFailed?.Invoke(this, eventArgs);
        }

        private StreamingSubscriptionInfo GetSubscriptionInfo(ExchangeAccount account, bool refreshGroupingInformation)
        {
            return _subscriptionInfoProvider.GetSubscriptionInfo(account, refreshGroupingInformation);
        }


        /// <summary>
        /// Per-account state inside a batch: the account, the stored subscription ID, and a
        /// Debouncer built with a one-second span that receives change notifications.
        /// </summary>
        private class UserAccount
        {
            public readonly Debouncer Debouncer = new Debouncer(TimeSpan.FromSeconds(1));

            public UserAccount(ExchangeAccount user)
            {
                User = user;
            }

            public ExchangeAccount User { get; private set; }
            public string SmtpAddress => User.SmtpAddress;

            /// <summary>
            /// Returns null when no subscription ID is stored, which makes RestoreSubscriptionGroup
            /// create a new subscription. Otherwise the service is asked for the subscription with
            /// that ID.
            /// </summary>
            public StreamingSubscriptionBase GetSubscription(ExchangeBaseService service)
            {
                if (SubscriptionId == null) return null;
                return service.GetStreamingSubscriptionById(SubscriptionId);
            }

            public string SubscriptionId { get; set; }
        }

        /// <summary>
        /// Owns one streaming connection and one service instance for up to 200 accounts. _lock
        /// serialises SubscribeImpl, and because Monitor locks are re-entrant, the nested
        /// SubscribeImpl call made from RestoreSubscriptionGroup on the same thread does not
        /// deadlock. _taskLock only guards the pending subscribe task.
        /// </summary>
        private class StreamingSubscriptionBatch : IDisposable
        {
            private readonly object _lock = new object();
            private readonly StreamingSubscriptionGroup _parentGroup;
            private readonly Timer _retryTimer;
            private readonly List<UserAccount> _accounts = new List<UserAccount>();
            private readonly Func<ExchangeBaseService> _serviceFactory;
            /// <summary>
            /// Lazy, so the factory runs once per CreateService call and only when the service is
            /// first used; CreateService replaces it on each rebuild.
            /// </summary>
            private Lazy<ExchangeBaseService> _service;
            private StreamingSubscriptionConnectionBase _connection;
            private TaskCompletionSource<bool> _subscribeTask;
            private readonly object _taskLock = new object();
            private bool _isDisposed;
            private const int MaxCapacity = 200;

            public StreamingSubscriptionBatch(StreamingSubscriptionGroup parentGroup, int batchId)
            {
                _parentGroup = parentGroup;
                InternalId = batchId;
                _serviceFactory = parentGroup._serviceFactory;
                // Created disabled with a due time of -1. SubscribeImpl arms it for a single shot
                // after a failed open, and the callback disables it again before rebuilding, so
                // only a later failure rearms it.
                _retryTimer = new Timer(_ =>
                {
                    _retryTimer.Change(-1, -1);
                    Info(UncategorizedLogEvents.Uncategorized_162, $"Retrying subscribing to group batch '{GroupInfo}'");
                    RestoreSubscriptionGroup();
                }, null, -1, -1);
            }

            private int InternalId { get; set; }
            /// <summary>
            /// Builds a new list on each read.
            /// </summary>
            public IReadOnlyList<ExchangeAccount> Users => _accounts.Select(x => x.User).ToList();
            public bool IsFull => _accounts.Count == MaxCapacity;
            /// <summary>
            /// False when no connection exists, including after ClearConnection.
            /// </summary>
            public bool IsConnected => _connection?.IsOpen ?? false;
            /// <summary>
            /// Label such as groupId[#2], used in log messages.
            /// </summary>
            private string GroupInfo => string.Format("{0}[#{1}]", _parentGroup.GroupId, InternalId);

            /// <summary>
            /// The stored subscription ID comes from the info provider without refreshing grouping
            /// data. If the batch is already connected, the whole connection is rebuilt so the new
            /// account's subscription is added to it.
            /// </summary>
            public void AddUser(ExchangeAccount user)
            {
                if (user == null) throw new ArgumentNullException(nameof(user));
                if (IsFull) throw new InvalidOperationException($"Group is full. Max. capacity is {MaxCapacity}");

                _accounts.Add(new UserAccount(user)
                {
                    SubscriptionId = _parentGroup.GetSubscriptionInfo(user, refreshGroupingInformation: false).SubscriptionId
                });

                if (IsConnected)
                {
                    Info(UncategorizedLogEvents.Uncategorized_163, user.FormatLogMessage($"Was added to the already connected group batch '{GroupInfo}' consisting of {Users.Count} users. Recreating the connection to include the subscription of the added user."));
                    RestoreSubscriptionGroup();
                }
            }

            /// <summary>
            /// Matches by SMTP address. When the batch becomes empty it disposes itself, closing
            /// the connection and failing any pending subscribe task; otherwise a connected batch
            /// is rebuilt without the account.
            /// </summary>
            public void RemoveUser(ExchangeAccount user)
            {
                if (user == null) throw new ArgumentNullException(nameof(user));

                UserAccount account = _accounts.SingleOrDefault(x => x.SmtpAddress == user.SmtpAddress);
                if (account != null)
                {
                    _accounts.Remove(account);
                }

                if (_accounts.Count == 0)
                {
                    Info(UncategorizedLogEvents.Uncategorized_164, user.FormatLogMessage($"Was removed from group batch '{GroupInfo}' as the only user. Disposing batch."));
                    Dispose();
                }
                else if (IsConnected)
                {
                    Info(UncategorizedLogEvents.Uncategorized_165, user.FormatLogMessage($"Was removed from the already connected group batch '{GroupInfo}' consisting of {Users.Count} users. Recreating the connection to exclude the subscription of the added user."));
                    RestoreSubscriptionGroup();
                }
            }

            public bool Contains(ExchangeAccount user)
            {
                return _accounts.Any(x => x.User.SmtpAddress == user.SmtpAddress);
            }

            /// <summary>
            /// Replaces any pending task with a fresh one before SubscribeImpl runs, so a result
            /// set during SubscribeImpl, such as a failed open, already completes the returned
            /// task.
            /// </summary>
            public Task Subscribe()
            {
                Task task;
                lock (_taskLock)
                {
                    _subscribeTask = new TaskCompletionSource<bool>();
                    task = _subscribeTask.Task;
                }
                SubscribeImpl();
                return task;
            }

            /// <summary>
            /// The first call builds service, connection and subscriptions through
            /// RestoreSubscriptionGroup, which ends by calling back into SubscribeImpl to open the
            /// connection. By the time the outer call reaches the second check the connection is
            /// usually open already, so it is not opened twice. Later calls, such as after a
            /// disconnect, find an existing closed connection and only reopen it.
            /// </summary>
            private void SubscribeImpl()
            {
                lock (_lock)
                {
                    if (_connection == null)
                    {
                        Info(UncategorizedLogEvents.Uncategorized_166, $"Subscribing to subscription group batch '{GroupInfo}' consisting of {Users.Count} user accounts.");
                        RestoreSubscriptionGroup();
                    }

                    if (_connection != null && _connection.IsOpen == false)
                    {
                        // Open runs as the group's current anchor mailbox.
                        _service.Value.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, _parentGroup.AnchorSmtpAddress);

                        try
                        {
                            _connection.Open();
                        }
                        catch (Exception ex)
                        {
                            // Fails the pending task before any other handling, so Subscribe
                            // callers stop waiting.
                            SetSubscribeTaskResult(false);
                            // A non-existent anchor mailbox counts as that account's failure: the
                            // account is removed and reported, and no retry is scheduled. Any
                            // other error retries the whole rebuild after one minute, unless the
                            // batch was disposed.
                            if (ex is ServiceResponseException serviceResponseException &&
                                serviceResponseException.ErrorCode == ServiceError.ErrorNonExistentMailbox)
                            {
                                var userAccount = _accounts.SingleOrDefault(x => x.SmtpAddress == _parentGroup.AnchorSmtpAddress);
                                if (userAccount != null)
                                {
                                    OnUserSubscriptionFailed(userAccount, serviceResponseException);
                                }
                            }
                            else
                            {
                                if (!_isDisposed)
                                {
                                    var retry = TimeSpan.FromMinutes(1);
                                    Error(UncategorizedLogEvents.Uncategorized_183, $"An error occurred while attempting to streaming connection to group batch '{GroupInfo}'. Will retry in {retry.TotalSeconds} seconds.", ex);
                                    _retryTimer.Change(retry, Timeout.InfiniteTimeSpan);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Marks the batch disposed so SubscribeImpl schedules no more retries. It then
            /// disposes the timer, closes the connection and completes any pending subscribe task
            /// with false.
            /// </summary>
            public void Dispose()
            {
                Info(UncategorizedLogEvents.Uncategorized_167, $"Disposing subscription group batch '{GroupInfo}'...");
                _isDisposed = true;
                _retryTimer.Dispose();
                if (_connection != null)
                {
                    ClearConnection();
                }
                SetSubscribeTaskResult(false);

                Info(UncategorizedLogEvents.Uncategorized_168, $"Subscription group batch '{GroupInfo}' was disposed");
            }

            /// <summary>
            /// Starts a new lazy service. If the previous service was created and its anchor
            /// mailbox differs from the new one, that service is dropped so nothing is copied from
            /// it; otherwise the new instance inherits state through ReuseAffinityProperties.
            /// Example: old anchor a@x and new anchor b@x give a plain new service, while the same
            /// anchor, or no recorded anchor, keeps the old cookies.
            /// </summary>
            private void CreateService(string anchorSmtpAddress)
            {
                var oldServiceInstance = _service != null && _service.IsValueCreated
                    ? _service.Value
                    : null;

                if (oldServiceInstance != null)
                {
                    string anchorSmtpOnOldServiceInstance = oldServiceInstance.GetAnchorMailbox();
                    if (anchorSmtpOnOldServiceInstance != null && anchorSmtpOnOldServiceInstance != anchorSmtpAddress)
                    {
                        Info(UncategorizedLogEvents.Uncategorized_169, $"{GroupInfo}: A new service instance will be created as anchor mailbox has changed from {anchorSmtpOnOldServiceInstance} to {anchorSmtpAddress}");
                        oldServiceInstance = null;
                    }
                }

                _service = new Lazy<ExchangeBaseService>(() =>
                {
                    var service = _serviceFactory();

                    ReuseAffinityProperties(service, oldServiceInstance);
                    return service;
                }, LazyThreadSafetyMode.ExecutionAndPublication);
            }

            /// <summary>
            /// Raised by the connection once it is open; completes the pending subscribe task with
            /// true.
            /// </summary>
            private void OnSubscriptionSuccessful(object sender, EventArgs e)
            {
                Info(UncategorizedLogEvents.Uncategorized_170, $"Connection for group batch '{GroupInfo}' consisting of {Users.Count} users was successfully established.");
                SetSubscribeTaskResult(true);
            }

            /// <summary>
            /// Moved item events whose ID changed are passed on first, before the account lookup,
            /// so they are reported even when no account matches the subscription.
            /// </summary>
            private void OnNotificationEvent(object sender, NotificationEventArgs args)
            {
                var itemIdChanges = args.Events.OfType<ItemEvent>().Where(f => f.EventType == EventType.Moved).ToList();
                foreach (var itemIdChange in itemIdChanges)
                {
                    if (!itemIdChange.ItemId.Equals(itemIdChange.OldItemId))
                    {
                        _parentGroup.OnCalendarItemIdChanged(itemIdChange.ItemId, itemIdChange.OldItemId);
                    }
                }

                UserAccount userAccount = _accounts.SingleOrDefault(x => x.SubscriptionId == args.Subscription.Id);
                if (userAccount == null)
                {
                    // should not happen. This can mean that the client failed to renew the subscription of one or all users.
                    Error(UncategorizedLogEvents.Uncategorized_184, GroupInfo + "|Received a notification event belonging subscription: " + args.Subscription.Id + " for which a matching user account could not be found. Restoring the subscription-group in an attempt to resolve the issue...");
                    RestoreSubscriptionGroup();
                    return;
                }

                // Change notifications for the account go to its Debouncer rather than being
                // raised directly.
                userAccount.Debouncer.Schedule(() => { _parentGroup.OnCalendarItemChanged(userAccount.User); });
            }

            /// <summary>
            /// Handles an error for one subscription. Unknown subscription IDs are ignored, and
            /// ErrorSubscriptionUnsubscribed only clears the stored ID. Expired, not-found or
            /// invalid subscriptions clear every account's ID and rebuild the batch, so all
            /// subscriptions are created anew. Any other error removes just this account and
            /// reports it to the group.
            /// </summary>
            private void OnSubscriptionError(object sender, SubscriptionErrorEventArgs args)
            {
                UserAccount userAccount = _accounts.SingleOrDefault(x => x.SubscriptionId == args.Subscription.Id);
                if (userAccount == null)
                {
                    return;
                }
                userAccount.SubscriptionId = null;

                // The chained casts leave null unless the exception is a ServiceResponseException.
                var serviceResponseException = args.Exception as ServiceRemoteException as ServiceResponseException;
                if (serviceResponseException != null && serviceResponseException.ErrorCode == ServiceError.ErrorSubscriptionUnsubscribed)
                {
                    return;
                }

                var message = userAccount.User.FormatLogMessage($"SubcriptionError occurred in subscription group batch '{GroupInfo}' (Error details: {GetErrorDetails(args.Exception)}): {args.Exception.ToAggregatedErrorMessage()} ");
                Info(UncategorizedLogEvents.Uncategorized_171, message);

                if (serviceResponseException != null)
                {
                    if (serviceResponseException.ErrorCode == ServiceError.ErrorExpiredSubscription || serviceResponseException.ErrorCode == ServiceError.ErrorSubscriptionNotFound || serviceResponseException.ErrorCode == ServiceError.ErrorInvalidSubscription)
                    {
                        Info(UncategorizedLogEvents.Uncategorized_172, $"Recreating all subscriptions in batch '{GroupInfo}' as a subscription in the batch was either not found or invalid.");
                        foreach (UserAccount account in _accounts)
                        {
                            account.SubscriptionId = null;
                        }
                        RestoreSubscriptionGroup();
                        return;
                    }
                }

                OnUserSubscriptionFailed(userAccount, serviceResponseException);

            }

            /// <summary>
            /// Clears the ID and removes the account from this batch before the group is told, so
            /// the group's empty-batch check sees the updated count.
            /// </summary>
            private void OnUserSubscriptionFailed(UserAccount userAccount, ServiceResponseException serviceResponseException)
            {
                userAccount.SubscriptionId = null;
                _accounts.Remove(userAccount);

                Info(UncategorizedLogEvents.Uncategorized_173, userAccount.User.FormatLogMessage($"Removed from subscription group batch '{GroupInfo}' due to subscription error. Raising UserSubscriptionFailed event."));
                _parentGroup.OnAccountSubscriptionFailed(this, new AccountSubscriptionFailedEventArgs(userAccount.User, serviceResponseException));
            }

            /// <summary>
            /// Reads the anchor before clearing anything, then rebuilds service and connection for
            /// it. A stored subscription is reused only when one exists and the service holds an
            /// exchange or back-end override cookie; otherwise a new streaming subscription is
            /// created while impersonating that account, and AccountSubscriptionCreated is raised.
            /// Accounts whose step throws are removed, and their failures are reported only after
            /// the batch has opened or disposed itself, so the group handler sees the final user
            /// count.
            /// </summary>
            private void RestoreSubscriptionGroup()
            {
                var anchorSmtp = _parentGroup.AnchorSmtpAddress;
                if (_connection != null)
                {
                    ClearConnection();
                }
                CreateService(anchorSmtp);
                CreateConnection(anchorSmtp);

                if (_accounts.Count > 0)
                {
                    ExchangeBaseService service = _service.Value;
                    // Iterates a copy because failing accounts are removed from _accounts inside
                    // the loop.
                    var accounts = new List<UserAccount>(_accounts);
                    var failedAccounts = new List<AccountSubscriptionFailedEventArgs>();
                    foreach (UserAccount userAccount in accounts)
                    {
                        StreamingSubscriptionBase subscription = userAccount.GetSubscription(service);
                        try
                        {
														// Example: a stored subscription with both cookies
														// empty still forces a new subscription, while a
														// stored one with either cookie set is reused as is.
														var mustResubscribe = subscription == null || !(!string.IsNullOrEmpty(service.GetExchangeCookie()) || !string.IsNullOrEmpty(service.GetBackEndOverrideCookie()));

														if (mustResubscribe)
														{
															Info(UncategorizedLogEvents.Uncategorized_174, userAccount.User.FormatLogMessage($"Creating streaming subscription in group '{GroupInfo}'..."));

															service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, userAccount.SmtpAddress);
															subscription = service.SubscribeToStreamingCalendarNotifications(userAccount.SmtpAddress);
															userAccount.SubscriptionId = subscription.Id;
															_parentGroup.OnAccountSubscriptionSucceeded(userAccount.User, subscription.Id);
															Info(UncategorizedLogEvents.Uncategorized_175, userAccount.User.FormatLogMessage($"Successfully created subscription in subscription group batch '{GroupInfo}'. SubscriptionId: {subscription.Id}"));
															Info(UncategorizedLogEvents.Uncategorized_176, userAccount.User.FormatLogMessage($"Subscription was made with X-BackEndOverrideCookie: {service.GetBackEndOverrideCookie() ?? "N/A"}"));
															Info(UncategorizedLogEvents.Uncategorized_177, userAccount.User.FormatLogMessage($"Subscription was made with exchangecookie: {service.GetExchangeCookie() ?? "N/A"}"));
														}

														_connection.AddSubscription(subscription);
                        }
                        catch (Exception ex)
                        {
                            Error(UncategorizedLogEvents.Uncategorized_182, userAccount.User.FormatLogMessage($"Could not create subscription. Will be removed from subscription group batch '{GroupInfo}'. Error details: {GetErrorDetails(ex)}"), ex);

                            _accounts.Remove(userAccount);
                            failedAccounts.Add(new AccountSubscriptionFailedEventArgs(userAccount.User, ex));
                        }
                    }

                    // SubscribeImpl opens the rebuilt connection; if every account failed, the
                    // batch disposes itself instead.
                    if (_accounts.Count > 0)
                    {
                        SubscribeImpl();
                    }
                    if (_accounts.Count == 0)
                    {
                        Dispose();
                    }

                    foreach (var eventArgsAfd in failedAccounts)
                    {
                        _parentGroup.OnAccountSubscriptionFailed(this, eventArgsAfd);
                    }
                }
            }

            /// <summary>
            /// Sets impersonation, anchor mailbox and affinity on the service before the connection
            /// is created from it, then wires the four handlers that ClearConnection unwires.
            /// </summary>
            private void CreateConnection(string anchorSmtpAddress)
            {
                ExchangeBaseService service = _service.Value;

                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, anchorSmtpAddress);

                service.SetAnchorMailbox(anchorSmtpAddress);
                service.SetPreferAffinity(true);

                Info(UncategorizedLogEvents.Uncategorized_178, $"{anchorSmtpAddress} is anchor mailbox for subscription group batch '{GroupInfo}'");

                _connection = service.CreateStreamingSubscriptionConnection(30);
                ((IStreamingSubscriptionConnectionSucceededEventProvider)_connection).OnSubscriptionSuccessful += this.OnSubscriptionSuccessful;
                _connection.OnNotificationEvent += this.OnNotificationEvent;
                _connection.OnSubscriptionError += this.OnSubscriptionError;
                _connection.OnDisconnect += this.OnDisconnect;
            }

            /// <summary>
            /// Handlers are detached before the close, so events raised while closing do not reach
            /// this batch.
            /// </summary>
            private void ClearConnection()
            {
                ((IStreamingSubscriptionConnectionSucceededEventProvider)_connection).OnSubscriptionSuccessful -= this.OnSubscriptionSuccessful;
                _connection.OnNotificationEvent -= this.OnNotificationEvent;
                _connection.OnSubscriptionError -= this.OnSubscriptionError;
                _connection.OnDisconnect -= this.OnDisconnect;
                _connection.CloseSafely();
                _connection.Dispose();
                _connection = null;
            }

            /// <summary>
            /// Reconnects while the batch still has accounts. With OAuth credentials the connection
            /// is discarded so SubscribeImpl rebuilds service, connection and subscriptions;
            /// otherwise SubscribeImpl reopens the existing connection. An empty batch is left
            /// disconnected.
            /// </summary>
            private void OnDisconnect(object sender, SubscriptionErrorEventArgs args)
            {
                var exceptionAsServiceResponseException = args.Exception as ServiceResponseException;
                if (exceptionAsServiceResponseException != null)
                {
                    Error(UncategorizedLogEvents.Uncategorized_185, "Received a ServiceReponseException in OnDisconnect", exceptionAsServiceResponseException);
                }

                var accounts = _accounts.Count;
                if (accounts > 0)
                {
                    Info(UncategorizedLogEvents.Uncategorized_179, $"Renewing streaming subscription connection for group batch '{GroupInfo}' consisting of {accounts} users.");

                    if (_connection != null)
                    {
                        // With OAuth credentials the connection is recreated instead of reopened
                        if (_service?.Value.Credentials is OAuthCredentials)
                        {
                            ClearConnection();
                        }
                    }

                    this.SubscribeImpl();
                }
                else
                {
                    Info(UncategorizedLogEvents.Uncategorized_180, $"Ending streaming subscription connection for group batch '{GroupInfo}' as it became empty.");
                }
            }



            /// <summary>
            /// TrySetResult plus clearing the field means only the first outcome per Subscribe call
            /// is reported; later calls do nothing until Subscribe creates a new task.
            /// </summary>
            private void SetSubscribeTaskResult(bool succeeded)
            {
                lock (_taskLock)
                {
                    if (_subscribeTask != null)
                    {
                        Info(UncategorizedLogEvents.Uncategorized_181, GroupInfo + ": Setting result of SubscribeTask to: " + succeeded.ToString());
                        _subscribeTask.TrySetResult(succeeded);
                        _subscribeTask = null;
                    }
                }
            }

            /// <summary>
            /// Carries state from the previous service onto the new one. Whatever CopyPropertiesTo
            /// copies, the new instance keeps its own credentials and trace listener, while the
            /// cookie container is taken from the old instance so its cookies stay in use. Without
            /// an old instance the new one is left unchanged.
            /// </summary>
            private static void ReuseAffinityProperties(ExchangeBaseService newServiceInstance, ExchangeBaseService oldServiceInstance)
            {
                if (oldServiceInstance != null)
                {
                    var credentials = newServiceInstance.Credentials;
                    var traceListener = newServiceInstance.TraceListener;
                    var cookie = oldServiceInstance.CookieContainer;

                    oldServiceInstance.CopyPropertiesTo(newServiceInstance);

                    newServiceInstance.Credentials = credentials;
                    newServiceInstance.CookieContainer = cookie;
                    newServiceInstance.TraceListener = traceListener;
                }
            }
        }

        /// <summary>
        /// As an iterator, nothing runs, including the null checks, until the result is enumerated,
        /// and each enumeration queries the provider again and builds new groups. Accounts are
        /// sorted case-insensitively by SMTP address and bucketed by the provider's
        /// SubscriptionGroup; an empty key gives the account a fresh GUID group of its own.
        /// Example: a@x and b@x with key K and c@x with no key yield group K holding a and b, plus
        /// a group holding only c.
        /// </summary>
        public static IEnumerable<StreamingSubscriptionGroup> Partition(IEnumerable<ExchangeAccount> accounts,
            Func<ExchangeBaseService> serviceFactory, IStreamingSubscriptionInfoProvider subscriptionInfoProvider)
        {
            if (accounts == null) throw new ArgumentNullException(nameof(accounts));
            if (serviceFactory == null) throw new ArgumentNullException(nameof(serviceFactory));
            if (subscriptionInfoProvider == null) throw new ArgumentNullException(nameof(subscriptionInfoProvider));

            var groups = new Dictionary<string, List<ExchangeAccount>>();
            foreach (ExchangeAccount account in accounts.OrderBy(u => u.SmtpAddress, StringComparer.OrdinalIgnoreCase).ToList())
            {
                var groupKey = subscriptionInfoProvider.GetSubscriptionInfo(account, false).SubscriptionGroup;
                if (string.IsNullOrEmpty(groupKey))
                {
                    var newGroupKey = Guid.NewGuid().ToString();
                    groupKey = newGroupKey;
                    Tallerel.Log.Info(UncategorizedLogEvents.Uncategorized_186, account.FormatLogMessage($"Was unable to obtain grouping information. A unique was assigned: {newGroupKey}"));
                }

                List<ExchangeAccount> userList;
                if (!groups.TryGetValue(groupKey, out userList))
                {
                    userList = new List<ExchangeAccount>();
                    groups[groupKey] = userList;
                }
                userList.Add(account);
            }

            foreach (var groupId in groups.Keys)
            {
                var group = new StreamingSubscriptionGroup(serviceFactory, subscriptionInfoProvider) { GroupId = groupId };
                foreach (ExchangeAccount user in groups[groupId])
                {
                    // Adding users in sorted order makes the alphabetically first account the
                    // anchor, and a key with more than 200 accounts gets several batches.
                    group.AddUser(user);
                }
                yield return group;
            }
        }

        /// <summary>
        /// Only remote service exceptions have a description; anything else reports N/A.
        /// </summary>
        private static string GetErrorDetails(Exception ex)
        {
            var exService = ex as ServiceRemoteException;
            if (exService != null)
            {
                return exService.GetErrorDescription();
            }

            return "N/A";
        }

    }
}
