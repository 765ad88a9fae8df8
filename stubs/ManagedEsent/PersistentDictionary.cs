// Stand-in for ManagedEsent's Microsoft.Isam.Esent.Collections.Generic.PersistentDictionary: a key-ordered dictionary written through to one file in its folder.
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
            if (!File.Exists(_file)) return;
            using (var stream = File.OpenRead(_file))
                foreach (var pair in (Dictionary<TKey, TValue>)Serializer.ReadObject(stream)) _items.Add(pair.Key, pair.Value);
        }

        private void Save()
        {
            var temp = _file + ".tmp";
            using (var stream = File.Create(temp)) Serializer.WriteObject(stream, new Dictionary<TKey, TValue>(_items));
            if (File.Exists(_file)) File.Delete(_file);
            File.Move(temp, _file);
        }

        public TValue this[TKey key]
        {
            get => _items[key];
            set { _items[key] = value; Save(); }
        }

        public ICollection<TKey> Keys => _items.Keys;
        public ICollection<TValue> Values => _items.Values;
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public bool ContainsKey(TKey key) => _items.ContainsKey(key);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(TKey key, TValue value) { _items.Add(key, value); Save(); }
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool Remove(TKey key) { var removed = _items.Remove(key); if (removed) Save(); return removed; }
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public void Clear() { _items.Clear(); Save(); }

        public void Dispose() { }
    }
}
