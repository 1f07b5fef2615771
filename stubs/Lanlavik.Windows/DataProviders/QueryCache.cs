// Stand-in for the maker's framework class Lanlavik.Data.QueryCache<TKey, TEntity, TCachedQuery>: the results a query data
// provider keeps (the entities loaded for each query), read by the provider: whether an entity of a key is among them,
// the entity of a key, every entity kept (each once); whether a query is cached (as its description compares queries)
// and its entities; a provider keeping its results itself adds a query's entities, entities without a query, or clears
// them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data
{
    public sealed class QueryCache<TKey, TEntity, TCachedQuery> where TEntity : class where TCachedQuery : class
    {
        private readonly List<QueryCacheEntry<TCachedQuery, TEntity>> _entries;
        private readonly Func<TEntity, TKey> _entityToKey;
        private readonly Func<TCachedQuery, TCachedQuery, bool> _areEquals;

        internal QueryCache(List<QueryCacheEntry<TCachedQuery, TEntity>> entries, Func<TEntity, TKey> entityToKey,
            Func<TCachedQuery, TCachedQuery, bool> areEquals = null)
        {
            _entries = entries;
            _entityToKey = entityToKey;
            _areEquals = areEquals;
        }

        /// <summary>Whether the query is cached (a cached query equal to it, as the description compares them, else by
        /// Equals).</summary>
        public bool ContainsQuery(TCachedQuery query) => FindEntry(query) != null;

        /// <summary>The entities cached for the query (null when it is not cached).</summary>
        public List<TEntity> GetEntitiesByQuery(TCachedQuery query) => FindEntry(query)?.Entities;

        /// <summary>Caches the entities of the query, in place of those cached for it.</summary>
        public void AddQuery(TCachedQuery query, IEnumerable<TEntity> entities)
        {
            lock (_entries)
            {
                QueryCacheEntry<TCachedQuery, TEntity> entry = FindEntry(query);
                if (entry != null)
                    _entries.Remove(entry);
                _entries.Add(new QueryCacheEntry<TCachedQuery, TEntity>(query, (entities ?? Enumerable.Empty<TEntity>()).ToList()));
            }
        }

        /// <summary>Keeps entities loaded by key, without a query of theirs: found by key, given by no query.</summary>
        public void AddEntities(IEnumerable<TEntity> entities)
        {
            lock (_entries)
                _entries.Add(new QueryCacheEntry<TCachedQuery, TEntity>(null, (entities ?? Enumerable.Empty<TEntity>()).ToList()));
        }

        /// <summary>Forgets every query and entity kept.</summary>
        public void Clear()
        {
            lock (_entries)
                _entries.Clear();
        }

        private QueryCacheEntry<TCachedQuery, TEntity> FindEntry(TCachedQuery query)
        {
            lock (_entries)
                return _entries.FirstOrDefault(e => e.Query != null && (_areEquals != null ? _areEquals(query, e.Query) : Equals(query, e.Query)));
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
