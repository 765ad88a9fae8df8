using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Tallerel.Collections
{
    /// <summary>A set that many threads may use at once.</summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items;

        public ConcurrentHashSet() : this(EqualityComparer<T>.Default)
        {
        }

        public ConcurrentHashSet(IEqualityComparer<T> comparer)
        {
            _items = new ConcurrentDictionary<T, byte>(comparer);
        }

        public int Count => _items.Count;

        /// <summary>Adds the item; <c>false</c> where it was there already.</summary>
        public bool Add(T item) => _items.TryAdd(item, 0);

        public bool Remove(T item) => _items.TryRemove(item, out _);

        public bool Contains(T item) => _items.ContainsKey(item);

        public void Clear() => _items.Clear();

        public IEnumerator<T> GetEnumerator() => _items.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
