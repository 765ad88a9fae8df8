// Stand-in for ManagedEsent's Microsoft.Isam.Esent.Collections.Generic.PersistentDictionary: a key-ordered dictionary read from one file in its folder; the program only reads it, so changing it is not supported.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Microsoft.Isam.Esent.Collections.Generic
{
    public sealed class PersistentDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable where TKey : IComparable<TKey>
    {
        private const string FileName = "PersistentDictionary.xml";
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<TKey, TValue>));
        private readonly SortedDictionary<TKey, TValue> _items = new SortedDictionary<TKey, TValue>();
        private readonly string _file;

        public PersistentDictionary(string directory)
        {
            if (directory == null) throw new ArgumentNullException(nameof(directory));
            Directory.CreateDirectory(directory);
            _file = Path.Combine(directory, FileName);
            // With no file, the dictionary starts empty. The real class keeps its data in an ESENT
            // database in this folder, which this stub never opens.
            if (!File.Exists(_file)) return;
            using (var stream = File.OpenRead(_file))
                foreach (var pair in (Dictionary<TKey, TValue>)Serializer.ReadObject(stream)) _items.Add(pair.Key, pair.Value);
        }

        public TValue this[TKey key]
        {
            get => _items[key];
            set => throw new NotSupportedException();
        }

        public ICollection<TKey> Keys => _items.Keys;
        public ICollection<TValue> Values => _items.Values;
        public int Count => _items.Count;
        public bool IsReadOnly => true;
        public bool ContainsKey(TKey key) => _items.ContainsKey(key);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(TKey key, TValue value) => throw new NotSupportedException();
        public void Add(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException();
        public bool Remove(TKey key) => throw new NotSupportedException();
        public bool Remove(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();

        /// <summary>
        /// This does nothing here, because the file was closed after loading. The real class closes
        /// its database.
        /// </summary>
        public void Dispose() { }
    }
}
