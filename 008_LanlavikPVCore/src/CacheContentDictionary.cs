/*
 * Wraps a Cache as a read-only dictionary keyed by its technical keys, calling a callback before
 * every read. Reads of a single key call the item callback with that key. Reads of the whole cache
 * (Keys, Values, enumeration) call the cache callback. Count always throws NotSupportedException.
 */
using IW;
using Lanlavik.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core
{
    public class CacheContentDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
        where TValue : class
    {
        private System.Action<TKey> _itemAccess;
        private System.Action _cacheAccess;
        private Cache<TKey, TValue> _cache;

        public CacheContentDictionary(Cache<TKey, TValue> cache, System.Action<TKey> itemAccess, System.Action cacheAccess)
        {
            this._cache = cache;
            this._cacheAccess = cacheAccess;
            this._itemAccess = itemAccess;
        }

        /// <summary>
        /// Routes per-key reads to cacheAccess and discards the key, so both kinds of read fire the
        /// same callback.
        /// </summary>
        public CacheContentDictionary(Cache<TKey, TValue> cache, System.Action cacheAccess) : this(cache, (key) => { cacheAccess(); }, cacheAccess) { }

        public bool ContainsKey(TKey key)
        {
            _itemAccess(key);
            return _cache.ContainsByTechnicalKey(key);
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                _cacheAccess();
                return _cache.TechnicalKeys;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            _itemAccess(key);
            return _cache.TryGetByTechnicalKey(key, out value);
        }

        public IEnumerable<TValue> Values
        {
            get
            {
                _cacheAccess();
                return _cache.Values;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                _itemAccess(key);
                return _cache.GetByTechnicalKey(key);
            }
        }

        public int Count
        {
            get
            {
                // Callers that need a size must enumerate instead, since reading Count always
                // throws.
                throw new NotSupportedException("IW doesn't provide this information.");
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            _cacheAccess();
            // Enumeration is lazy: cacheAccess fires once here, then each value is fetched by
            // GetByTechnicalKey only when its pair is reached, without any itemAccess call.
            return _cache.TechnicalKeys.Select(key => new KeyValuePair<TKey, TValue>(key, _cache.GetByTechnicalKey(key))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
