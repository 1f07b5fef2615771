// Stand-in for the maker's framework class Lanlavik.IC.Common.Collections.MemoryCache<TKey, TValue>: values kept by key
// with the time (UTC) each was put in, so that the entries older than a given time can be dropped.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common.Collections
{
    public class MemoryCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, (TValue Value, DateTime AddedUtc)> _entries = new Dictionary<TKey, (TValue, DateTime)>();

        /// <summary>The number of values kept.</summary>
        public int Count => _entries.Count;

        /// <summary>Whether a value is kept for the key.</summary>
        public bool Contains(TKey key)
        {
            return _entries.ContainsKey(key);
        }

        /// <summary>Keeps the value for the key (replacing the one kept for it), dated now.</summary>
        public void Add(TKey key, TValue value)
        {
            _entries[key] = (value, DateTime.UtcNow);
        }

        /// <summary>Drops the value kept for the key; false when there was none.</summary>
        public bool Remove(TKey key)
        {
            return _entries.Remove(key);
        }

        /// <summary>Gives the value kept for the key.</summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (_entries.TryGetValue(key, out var entry))
            {
                value = entry.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        /// <summary>Drops the values put in before the given time (UTC).</summary>
        public void RemoveOlder(DateTime limitUtc)
        {
            foreach (TKey key in _entries.Where(item => item.Value.AddedUtc < limitUtc).Select(item => item.Key).ToList())
            {
                _entries.Remove(key);
            }
        }

        /// <summary>Drops every value.</summary>
        public void Clear()
        {
            _entries.Clear();
        }
    }
}
