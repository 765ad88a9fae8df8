using System;
using System.Collections.Concurrent;

namespace SyreTor.Caching
{
    /// <summary>
    /// Values by key that are made once (<see cref="CreateInitialValue"/>) and then renewed (<see cref="Update"/>) when
    /// asked for after they have been kept for the update interval; a renewal that throws keeps the old value until the
    /// next interval (the exception goes to the caller).
    /// </summary>
    public abstract class PeriodicUpdatingCache<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Entry> _entries = new ConcurrentDictionary<TKey, Entry>();

        protected PeriodicUpdatingCache(TimeSpan updateInterval)
        {
            UpdateInterval = updateInterval;
        }

        public TimeSpan UpdateInterval { get; }

        protected abstract TValue CreateInitialValue(TKey key);

        protected abstract TValue Update(TValue oldValue);

        protected virtual DateTime UtcNow => DateTime.UtcNow;

        public TValue Get(TKey key)
        {
            var entry = _entries.GetOrAdd(key, k => new Entry(CreateInitialValue(k), DateTime.MinValue));
            if (UtcNow - entry.UpdatedAt < UpdateInterval)
                return entry.Value;

            lock (entry)
            {
                if (UtcNow - entry.UpdatedAt >= UpdateInterval)
                {
                    try
                    {
                        entry.Value = Update(entry.Value);
                    }
                    finally
                    {
                        entry.UpdatedAt = UtcNow;
                    }
                }

                return entry.Value;
            }
        }

        public TValue this[TKey key] => Get(key);

        public void Invalidate(TKey key) => _entries.TryRemove(key, out _);

        private class Entry
        {
            public Entry(TValue value, DateTime updatedAt)
            {
                Value = value;
                UpdatedAt = updatedAt;
            }

            public TValue Value { get; set; }

            public DateTime UpdatedAt { get; set; }
        }
    }
}
