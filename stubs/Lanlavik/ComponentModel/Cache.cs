// Stand-in for the maker's framework class Lanlavik.ComponentModel.Cache<TKey, TValue>: entities kept by key (an entity's
// key is its property marked [Key], else its Id), with the state of what it holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanlavik.ComponentModel
{
    public class Cache<TKey, TValue> : IEnumerable<TValue> where TValue : class
    {
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        public CacheState State { get; set; }

        public int Count => _values.Count;

        public IEnumerable<TKey> Keys => _values.Keys.ToList();

        public IEnumerable<TValue> Values => _values.Values.ToList();

        public TValue this[TKey key] => _values[key];

        /// <summary>Adds the entity under its key, replacing the one held under it.</summary>
        public void Add(TValue value) => _values[KeyOf(value)] = value;

        public void Add(TKey key, TValue value) => _values[key] = value;

        public bool ContainsKey(TKey key) => key != null && _values.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value)
        {
            value = null;
            return key != null && _values.TryGetValue(key, out value);
        }

        /// <summary>The entity of the key, or null.</summary>
        public TValue Get(TKey key) => TryGetValue(key, out TValue value) ? value : null;

        public bool Remove(TKey key) => key != null && _values.Remove(key);

        /// <summary>Empties the cache, which then holds nothing loaded.</summary>
        public void Clear()
        {
            _values.Clear();
            State = CacheState.Default;
        }

        public IEnumerator<TValue> GetEnumerator() => Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static TKey KeyOf(TValue value)
        {
            PropertyInfo key = typeof(TValue).GetProperties().FirstOrDefault(p => p.GetCustomAttributes().Any(a => a.GetType().Name == "KeyAttribute"))
                               ?? typeof(TValue).GetProperty("Id");
            if (key == null)
                throw new NotSupportedException(typeof(TValue).FullName + " has no key: add it with its key.");
            return (TKey)key.GetValue(value);
        }
    }
}
