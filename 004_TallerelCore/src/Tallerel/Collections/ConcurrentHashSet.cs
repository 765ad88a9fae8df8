using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Tallerel.Collections
{
    /// <summary>A set that many threads may use at once.</summary>
    public class ConcurrentHashSet<T>
    {
        /// <summary>
        /// Only the keys hold data. The byte values are always 0, and a null item throws as a
        /// dictionary key would.
        /// </summary>
        private readonly ConcurrentDictionary<T, byte> _items = new ConcurrentDictionary<T, byte>(EqualityComparer<T>.Default);

        /// <summary>Adds the item; <c>false</c> where it was there already.</summary>
        public bool Add(T item) => _items.TryAdd(item, 0);
    }
}
