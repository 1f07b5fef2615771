// Stand-in for the maker's framework class Lanlavik.Data.QueryCache<TKey, TEntity, TCachedQuery>: the results a query data
// provider keeps (the entities loaded for each query), read by the provider: whether an entity of a key is among them,
// the entity of a key, every entity kept (each once).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data
{
    public sealed class QueryCache<TKey, TEntity, TCachedQuery> where TEntity : class where TCachedQuery : class
    {
        private readonly List<QueryCacheEntry<TCachedQuery, TEntity>> _entries;
        private readonly Func<TEntity, TKey> _entityToKey;

        internal QueryCache(List<QueryCacheEntry<TCachedQuery, TEntity>> entries, Func<TEntity, TKey> entityToKey)
        {
            _entries = entries;
            _entityToKey = entityToKey;
        }

        public bool ContainsEntity(TKey key) => GetEntity(key) != null;

        public TEntity GetEntity(TKey key)
        {
            lock (_entries)
                return _entries.SelectMany(e => e.Entities).FirstOrDefault(e => EqualityComparer<TKey>.Default.Equals(_entityToKey(e), key));
        }

        public IEnumerable<TEntity> GetEntities()
        {
            lock (_entries)
            {
                var entities = new List<TEntity>();
                var keys = new HashSet<TKey>();
                foreach (TEntity entity in _entries.SelectMany(e => e.Entities))
                {
                    TKey entityKey = _entityToKey(entity);
                    if (entityKey == null || keys.Add(entityKey))
                        entities.Add(entity);
                }
                return entities;
            }
        }
    }
}
