using System;
using System.Threading;

namespace Tallerel.Threading
{
    /// <summary>
    /// Runs only the last of a burst of scheduled actions: an action runs once <see cref="Interval"/> has passed
    /// without another call to <see cref="Schedule"/>; each call replaces the action still waiting.
    /// </summary>
    public sealed class Debouncer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private Action _pending;
        private bool _disposed;

        public Debouncer(TimeSpan interval)
        {
            if (interval < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(interval));
            Interval = interval;
            // The timer is created stopped, so nothing runs before the first Schedule.
            _timer = new Timer(_ => RunPending(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public TimeSpan Interval { get; }

        public void Schedule(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_lock)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(Debouncer));
                _pending = action;
                // Each call restarts the countdown. With an infinite period the timer fires once
                // per burst.
                _timer.Change(Interval, Timeout.InfiniteTimeSpan);
            }
        }

        private void RunPending()
        {
            Action action;
            lock (_lock)
            {
                // The action is taken and cleared under the lock. A racing Schedule either lands
                // before (its action runs now) or after (it gets its own full interval).
                action = _pending;
                _pending = null;
            }

            // The action runs outside the lock on a timer thread, so it may call Schedule itself
            // without blocking.
            action?.Invoke();
        }

        /// <summary>Drops the waiting action.</summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _pending = null;
            }

            // A tick already under way when the timer is disposed finds nothing pending and does
            // nothing.
            _timer.Dispose();
        }
    }
}
