// Stand-in for the maker's framework class Lanlavik.Data.Cache<TKey, TValue>: entities kept by their technical key (the
// key they are added under; an entity added alone is kept under its property marked [Key], else its Id), with the state
// of what it holds. It gives no count of what it holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanlavik.Data
{
    public class Cache<TKey, TValue> : IEnumerable<TValue> where TValue : class
    {
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        public CacheState State { get; set; }

        public IEnumerable<TKey> TechnicalKeys => _values.Keys.ToList();

        public IEnumerable<TValue> Values => _values.Values.ToList();

        /// <summary>Adds the entity under its key, replacing the one held under it.</summary>
        public void Add(TValue value) => _values[KeyOf(value)] = value;

        /// <summary>Adds each entity under its key.</summary>
        public void Add(IEnumerable<TValue> values)
        {
            foreach (TValue value in values)
                Add(value);
        }

        public void Add(TKey key, TValue value) => _values[key] = value;

        public bool ContainsByTechnicalKey(TKey key) => key != null && _values.ContainsKey(key);

        public bool ContainsKey(TKey key) => ContainsByTechnicalKey(key);

        public bool TryGetByTechnicalKey(TKey key, out TValue value) => TryGetValue(key, out value);

        /// <summary>The entity of the key; throws when none is held under it.</summary>
        public TValue GetByTechnicalKey(TKey key) => _values[key];

        public bool TryGetValue(TKey key, out TValue value)
        {
            value = null;
            return key != null && _values.TryGetValue(key, out value);
        }

        /// <summary>Splits the keys into the entities held under them and the keys under which none is held.</summary>
        public void GetByTechnicalKeys(IEnumerable<TKey> keys, out IEnumerable<TValue> found, out IEnumerable<TKey> missing)
        {
            List<TValue> foundValues = new List<TValue>();
            List<TKey> missingKeys = new List<TKey>();
            foreach (TKey key in keys)
            {
                if (TryGetValue(key, out TValue value))
                    foundValues.Add(value);
                else
                    missingKeys.Add(key);
            }
            found = foundValues;
            missing = missingKeys;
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
