// Stand-in for the maker's framework class Lanlavik.Data.QueryBusinessDataProviderBase: a data provider of entities loaded
// by query. A query asked for (public) is turned into the query kept in the cache (ConvertToCachedQuery); the entities
// of a cached query that matches it are reused, else LoadData loads them; GetDisplayableEntities then keeps those the
// public query shows. An entity is found by its key among the cached ones, else loaded by an IdsToLoad query.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.ComponentModel;

namespace Lanlavik.Data
{
    public abstract class QueryBusinessDataProviderBase<TProvider, TKey, TEntity, TPublicQuery, TCachedQuery> : BusinessDataProviderBase
        where TProvider : class where TEntity : class where TPublicQuery : class where TCachedQuery : class
    {
        private readonly List<QueryCacheEntry<TCachedQuery, TEntity>> _entries = new List<QueryCacheEntry<TCachedQuery, TEntity>>();

        /// <summary>The provider's description (one provider per context), with the description of its cache.</summary>
        public static readonly QueryBusinessDataProviderDescription<TProvider, TKey, TEntity, TCachedQuery> Description =
            new QueryBusinessDataProviderDescription<TProvider, TKey, TEntity, TCachedQuery>(ObjectScope.Context);

        private List<QueryCacheEntry<TCachedQuery, TEntity>> Entries =>
            Description.QueryCacheDescription != null && Description.QueryCacheDescription.IsShared
                ? Description.QueryCacheDescription.SharedEntries
                : _entries;

        /// <summary>The results the provider keeps, as its derived providers read them.</summary>
        protected QueryCache<TKey, TEntity, TCachedQuery> QueriesCache => new QueryCache<TKey, TEntity, TCachedQuery>(Entries, EntityToKey);

        /// <summary>The entities the public query shows (loaded once per matching cached query).</summary>
        public IEnumerable<TEntity> GetEntities(TPublicQuery query, out BusinessResult businessResult)
        {
            BusinessResult<IEnumerable<TEntity>> result = GetEntities(query);
            businessResult = result;
            return result.Value;
        }

        public BusinessResult<IEnumerable<TEntity>> GetEntities(TPublicQuery query)
        {
            var result = new BusinessResult<IEnumerable<TEntity>>();
            List<TEntity> values = GetCachedOrLoad(query, result);
            result.Value = values == null ? Enumerable.Empty<TEntity>() : GetDisplayableEntities(values, query).ToList();
            return result;
        }

        /// <summary>The entity the query designates.</summary>
        public TEntity GetEntity(TPublicQuery query)
        {
            var result = new BusinessResult();
            List<TEntity> values = GetCachedOrLoad(query, result);
            return values == null ? null : GetEntityByQuery(query, values);
        }

        /// <summary>The entity of the key: a cached one, else the one an IdsToLoad query loads.</summary>
        public TEntity GetEntity(TKey key)
        {
            lock (Entries)
            {
                TEntity cached = Entries.SelectMany(e => e.Entities).FirstOrDefault(e => KeyEquals(e, key));
                if (cached != null)
                    return cached;
            }
            TCachedQuery query = Activator.CreateInstance<TCachedQuery>();
            SetIdsToLoad(query, key);
            IEnumerable<TEntity> loaded = LoadData(query, out BusinessResult businessResult);
            List<TEntity> entities = (loaded ?? Enumerable.Empty<TEntity>()).ToList();
            if (businessResult == null || businessResult.IsSuccess)
            {
                lock (Entries)
                    Entries.Add(new QueryCacheEntry<TCachedQuery, TEntity>(query, entities));
            }
            return entities.FirstOrDefault(e => KeyEquals(e, key));
        }

        /// <summary>The entities cached, whatever query loaded them (each once).</summary>
        public IEnumerable<TEntity> GetEntities()
        {
            lock (Entries)
            {
                var entities = new List<TEntity>();
                var keys = new HashSet<TKey>();
                foreach (TEntity entity in Entries.SelectMany(e => e.Entities))
                {
                    TKey entityKey = EntityToKey(entity);
                    if (entityKey == null || keys.Add(entityKey))
                        entities.Add(entity);
                }
                return entities;
            }
        }

        /// <summary>The entity of the key (a cached one, else the one its load gives).</summary>
        public TEntity KeyToEntity(TKey key) => GetEntity(key);

        /// <summary>The cached entities of the keys; the keys of none cached go to notInCache (to load).</summary>
        public List<TEntity> GetEntitiesInCache(IEnumerable<TKey> keys, out List<TKey> notInCache)
        {
            var found = new List<TEntity>();
            notInCache = new List<TKey>();
            lock (Entries)
            {
                Dictionary<TKey, TEntity> cached = new Dictionary<TKey, TEntity>();
                foreach (TEntity entity in Entries.SelectMany(e => e.Entities))
                {
                    TKey entityKey = EntityToKey(entity);
                    if (entityKey != null && !cached.ContainsKey(entityKey))
                        cached.Add(entityKey, entity);
                }
                foreach (TKey key in keys ?? Enumerable.Empty<TKey>())
                {
                    if (key != null && cached.TryGetValue(key, out TEntity entity))
                        found.Add(entity);
                    else
                        notInCache.Add(key);
                }
            }
            return found;
        }

        /// <summary>Keeps the entities as those of the query (loaded elsewhere, as the loading lists do): a later
        /// query matching it is answered from them.</summary>
        public void AddToCache(TPublicQuery query, IEnumerable<TEntity> entities) => AddToCache(query, entities, AddToCacheMode.Replace);

        public void AddToCache(TPublicQuery query, IEnumerable<TEntity> entities, AddToCacheMode mode)
        {
            TCachedQuery cachedQuery = ConvertToCachedQuery(query);
            List<TEntity> list = (entities ?? Enumerable.Empty<TEntity>()).ToList();
            lock (Entries)
            {
                QueryCacheEntry<TCachedQuery, TEntity> entry = Entries.FirstOrDefault(e => Matches(query, cachedQuery, e.Query));
                if (entry != null)
                    Entries.Remove(entry);
                Entries.Add(new QueryCacheEntry<TCachedQuery, TEntity>(cachedQuery, list));
            }
        }

        /// <summary>Adds an entity (a new or saved one) to the cached queries: in place of the one of its key where
        /// one is cached, else to each of them (each query then shows it or not as it filters).</summary>
        public void AddEntity(TEntity entity)
        {
            if (entity == null)
                return;
            TKey key = EntityToKey(entity);
            lock (Entries)
            {
                List<QueryCacheEntry<TCachedQuery, TEntity>> holding = Entries.Where(e => e.Entities.Any(x => KeyEquals(x, key))).ToList();
                foreach (QueryCacheEntry<TCachedQuery, TEntity> entry in holding.Count > 0 ? holding : Entries)
                    Put(entry.Entities, entity);
            }
        }

        public void AddEntities(IEnumerable<TEntity> entities)
        {
            foreach (TEntity entity in entities ?? Enumerable.Empty<TEntity>())
                AddEntity(entity);
        }

        /// <summary>Keeps the entities as those of the query that sets nothing (all the provider gives, loaded elsewhere as the
        /// loading lists do).</summary>
        public void AddToCache(IEnumerable<TEntity> entities) => AddToCache(Activator.CreateInstance<TPublicQuery>(), entities);

        /// <summary>Adds the entities to those kept for the query (its cached list made when it has none), each in place of
        /// the one of its key.</summary>
        public void AddEntities(TPublicQuery query, IEnumerable<TEntity> entities)
        {
            TCachedQuery cachedQuery = ConvertToCachedQuery(query);
            lock (Entries)
            {
                QueryCacheEntry<TCachedQuery, TEntity> entry = Entries.FirstOrDefault(e => Matches(query, cachedQuery, e.Query));
                if (entry == null)
                {
                    entry = new QueryCacheEntry<TCachedQuery, TEntity>(cachedQuery, new List<TEntity>());
                    Entries.Add(entry);
                }
                foreach (TEntity entity in entities ?? Enumerable.Empty<TEntity>())
                    Put(entry.Entities, entity);
            }
        }

        /// <summary>The entities are all those there are: they update the cached queries (as AddEntities does) and become
        /// those of the query that sets nothing, so that a query of every entity is answered without a load.</summary>
        public void AddAllEntities(IEnumerable<TEntity> entities)
        {
            List<TEntity> list = (entities ?? Enumerable.Empty<TEntity>()).ToList();
            AddEntities(list);
            AddToCache(list);
        }

        /// <summary>Takes the entity of the key out of every cached query.</summary>
        public void RemoveEntity(TKey key)
        {
            lock (Entries)
            {
                foreach (QueryCacheEntry<TCachedQuery, TEntity> entry in Entries)
                    entry.Entities.RemoveAll(e => KeyEquals(e, key));
            }
        }

        /// <summary>Forgets the cached queries the query matches (loaded again when asked for).</summary>
        public void ClearCacheByQuery(TPublicQuery query)
        {
            TCachedQuery cachedQuery = ConvertToCachedQuery(query);
            lock (Entries)
                Entries.RemoveAll(e => Matches(query, cachedQuery, e.Query));
        }

        /// <summary>Takes the entities of the keys out of every cached query (loaded again when asked for).</summary>
        public void ClearCacheByKeys(IEnumerable<TKey> keys)
        {
            if (keys == null)
                return;
            foreach (TKey key in keys.ToList())
                RemoveEntity(key);
        }

        public void ClearCache() => Clear();

        /// <summary>Forgets every cached query (the entities are loaded again when asked for).</summary>
        public void Clear()
        {
            lock (Entries)
                Entries.Clear();
        }

        public void Invalidate() => Clear();

        public void InvalidateAllQueries() => Clear();

        /// <summary>Loads the entities of a cached query.</summary>
        protected virtual IEnumerable<TEntity> LoadData(TCachedQuery query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return Enumerable.Empty<TEntity>();
        }

        /// <summary>The query kept in the cache for a public one: a copy of it by default.</summary>
        protected virtual TCachedQuery ConvertToCachedQuery(TPublicQuery publicQuery)
        {
            if (publicQuery == null)
                return null;
            if (publicQuery is TCachedQuery)
                return (TCachedQuery)MemberwiseCloneMethod.Invoke(publicQuery, null);
            TCachedQuery cachedQuery = Activator.CreateInstance<TCachedQuery>();
            foreach (PropertyInfo target in typeof(TCachedQuery).GetProperties().Where(p => p.CanWrite))
            {
                PropertyInfo source = typeof(TPublicQuery).GetProperty(target.Name);
                if (source != null && source.CanRead && target.PropertyType.IsAssignableFrom(source.PropertyType))
                    target.SetValue(cachedQuery, source.GetValue(publicQuery));
            }
            return cachedQuery;
        }

        /// <summary>The entities of the public query among those loaded.</summary>
        protected virtual IEnumerable<TEntity> GetDisplayableEntities(IEnumerable<TEntity> values, TPublicQuery parameters) => values;

        /// <summary>The entity a query designates among those loaded: the first one shown.</summary>
        protected virtual TEntity GetEntityByQuery(TPublicQuery query, IEnumerable<TEntity> values) =>
            GetDisplayableEntities(values, query).FirstOrDefault();

        /// <summary>The comparison every query provider starts with: two queries given.</summary>
        protected static bool AreEqualsEvent(TPublicQuery publicQuery, TCachedQuery cachedQuery) => publicQuery != null && cachedQuery != null;

        /// <summary>The key of an entity: its property marked [Key], else its Id.</summary>
        protected virtual TKey EntityToKey(TEntity entity)
        {
            PropertyInfo key = KeyProperty;
            if (key == null)
                throw new NotSupportedException(typeof(TEntity).FullName + " has no key: its provider must override EntityToKey.");
            return (TKey)key.GetValue(entity);
        }

        private List<TEntity> GetCachedOrLoad(TPublicQuery publicQuery, BusinessResult result)
        {
            TCachedQuery cachedQuery = ConvertToCachedQuery(publicQuery);
            lock (Entries)
            {
                QueryCacheEntry<TCachedQuery, TEntity> entry = Entries.FirstOrDefault(e => Matches(publicQuery, cachedQuery, e.Query));
                if (entry != null)
                    return entry.Entities;
            }
            IEnumerable<TEntity> loaded = LoadData(cachedQuery, out BusinessResult businessResult);
            if (businessResult != null)
                result.Merge(businessResult);
            if (loaded == null)
                return null;
            List<TEntity> entities = loaded.ToList();
            if (result.IsSuccess)
            {
                lock (Entries)
                    Entries.Add(new QueryCacheEntry<TCachedQuery, TEntity>(cachedQuery, entities));
            }
            return entities;
        }

        private bool Matches(TPublicQuery publicQuery, TCachedQuery converted, TCachedQuery cached)
        {
            QueryCacheDescription<TKey, TEntity, TCachedQuery> description = Description.QueryCacheDescription;
            if (description != null && description.HasAreEquals)
                return publicQuery is TCachedQuery asCached ? description.AreEquals(asCached, cached) : description.AreEquals(converted, cached);
            return QueryComparer.PropertiesEqual(converted, cached);
        }

        /// <summary>Puts the entity in the list, in place of the one of the same key.</summary>
        private void Put(List<TEntity> entities, TEntity entity)
        {
            TKey key = EntityToKey(entity);
            int index = entities.FindIndex(e => KeyEquals(e, key));
            if (index >= 0)
                entities[index] = entity;
            else
                entities.Add(entity);
        }

        private bool KeyEquals(TEntity entity, TKey key) => EqualityComparer<TKey>.Default.Equals(EntityToKey(entity), key);

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static PropertyInfo KeyProperty =>
            typeof(TEntity).GetProperties().FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null)
            ?? typeof(TEntity).GetProperty("Id");

        /// <summary>Sets the query's IdsToLoad (a set or a list of keys) to the one key.</summary>
        private static void SetIdsToLoad(TCachedQuery query, TKey key)
        {
            PropertyInfo ids = typeof(TCachedQuery).GetProperty("IdsToLoad");
            if (ids == null || !ids.CanWrite)
                throw new NotSupportedException(typeof(TCachedQuery).FullName + " has no IdsToLoad: its entities cannot be loaded by key.");
            object collection = Activator.CreateInstance(ids.PropertyType.IsInterface ? typeof(List<TKey>) : ids.PropertyType);
            collection.GetType().GetMethod("Add", new[] { typeof(TKey) }).Invoke(collection, new object[] { key });
            ids.SetValue(query, collection);
        }
    }

    /// <summary>Compares two queries property by property (collections by their values, in any order).</summary>
    public static class QueryComparer
    {
        public static bool PropertiesEqual(object first, object second)
        {
            if (first == null || second == null)
                return first == null && second == null;
            if (first.GetType() != second.GetType())
                return false;
            foreach (PropertyInfo property in first.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                object a = property.GetValue(first);
                object b = property.GetValue(second);
                if (a is IEnumerable aItems && !(a is string) && b is IEnumerable bItems)
                {
                    List<object> aList = aItems.Cast<object>().ToList();
                    List<object> bList = bItems.Cast<object>().ToList();
                    if (aList.Count != bList.Count || aList.Except(bList).Any())
                        return false;
                }
                else if (!Equals(a, b))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

namespace Lanlavik.Data
{
    /// <summary>How entities given to a query data provider's cache join what it holds for that query.</summary>
    public enum AddToCacheMode
    {
        /// <summary>They become the query's entities.</summary>
        Replace = 0
    }
}
