using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.DataProvider
{
    /// <summary>
    /// The product's data provider of lookup entities kept by key. The entities of each filter are loaded once
    /// (LoadEntities, for the filter's query or the ids asked for) and kept with the filter; an entity asked for by key
    /// comes from what is kept, else from a load of its id. Screens add the entities they loaded or saved themselves
    /// (AddEntities, AddEntity, RemoveEntity) and empty it (Clear, Invalidate).
    /// </summary>
    public abstract class DataProviderBase<TKey, TEntity, TFilter> : BusinessDataProviderBase
        where TEntity : class where TFilter : class
    {
        private readonly Dictionary<TKey, TEntity> _entities = new Dictionary<TKey, TEntity>();
        private readonly List<KeyValuePair<TFilter, List<TKey>>> _queries = new List<KeyValuePair<TFilter, List<TKey>>>();
        private bool _allLoaded;

        /// <summary>The entities of the filter (loaded once per filter).</summary>
        public BusinessResult<IEnumerable<TEntity>> GetEntities(TFilter filter)
        {
            var result = new BusinessResult<IEnumerable<TEntity>>();
            List<TEntity> values = GetOrLoad(filter, result);
            result.Value = GetDisplayableEntities(values, filter).ToList();
            return result;
        }

        public IEnumerable<TEntity> GetEntities(TFilter filter, out BusinessResult businessResult)
        {
            BusinessResult<IEnumerable<TEntity>> result = GetEntities(filter);
            businessResult = result;
            return result.Value;
        }

        /// <summary>Loads the entities of the filter again and keeps them.</summary>
        public IEnumerable<TEntity> InitEntities(TFilter filter, out BusinessResult businessResult)
        {
            lock (_entities)
                _queries.RemoveAll(q => QueryComparer.PropertiesEqual(q.Key, filter));
            return GetEntities(filter, out businessResult);
        }

        /// <summary>Loads the entities of the filter again and keeps them; the result of the load.</summary>
        public BusinessResult InitEntities(TFilter filter)
        {
            InitEntities(filter, out BusinessResult businessResult);
            return businessResult;
        }

        /// <summary>The entity of the key: a kept one, else the one a load of its id gives (null when none).</summary>
        public TEntity GetEntity(TKey key)
        {
            lock (_entities)
            {
                if (key != null && _entities.TryGetValue(key, out TEntity entity))
                    return entity;
            }
            if (key == null || _allLoaded)
                return null;
            TFilter filter = Activator.CreateInstance<TFilter>();
            if (!SetIdsToLoad(filter, key))
                return null;
            IEnumerable<TEntity> loaded = LoadEntities(filter, LoadingKind.IdentifierValues, out BusinessResult businessResult);
            if (loaded != null && (businessResult == null || businessResult.IsSuccess))
                AddEntities(loaded);
            return loaded?.FirstOrDefault(e => KeyEquals(e, key));
        }

        /// <summary>The kept entity of that name (as the provider's <see cref="GetEntityByName(string, IEnumerable{TEntity})"/>
        /// matches names; null when none).</summary>
        public TEntity GetEntityByName(string name)
        {
            List<TEntity> values;
            lock (_entities)
                values = _entities.Values.ToList();
            return GetEntityByName(name, values);
        }

        /// <summary>The entities kept (whatever filter loaded them).</summary>
        public IEnumerable<TEntity> GetEntities()
        {
            lock (_entities)
                return _entities.Values.ToList();
        }

        /// <summary>The entities kept, for a provider that reloads them (taken before it clears its cache).</summary>
        protected IEnumerable<TEntity> GetCacheValues() => GetEntities();

        /// <summary>Keeps the entities (replacing those of the same key).</summary>
        public void AddEntities(IEnumerable<TEntity> entities)
        {
            if (entities == null)
                return;
            lock (_entities)
            {
                foreach (TEntity entity in entities)
                    _entities[EntityToKey(entity)] = entity;
            }
        }

        /// <summary>Keeps the entities as those of the filter.</summary>
        public void AddEntities(TFilter filter, IEnumerable<TEntity> entities)
        {
            List<TEntity> list = (entities ?? Enumerable.Empty<TEntity>()).ToList();
            AddEntities(list);
            lock (_entities)
            {
                _queries.RemoveAll(q => QueryComparer.PropertiesEqual(q.Key, filter));
                _queries.Add(new KeyValuePair<TFilter, List<TKey>>(filter, list.Select(EntityToKey).ToList()));
            }
        }

        public void AddToCache(IEnumerable<TEntity> entities) => AddEntities(entities);

        public void AddToCache(TFilter filter, IEnumerable<TEntity> entities) => AddEntities(filter, entities);

        /// <summary>Keeps the entities as every entity there is: a key not among them is not loaded.</summary>
        public void AddAllEntities(IEnumerable<TEntity> entities)
        {
            AddEntities(entities);
            _allLoaded = true;
        }

        public void AddEntity(TEntity entity) => AddEntities(new[] { entity });

        public void RemoveEntity(TKey key)
        {
            lock (_entities)
            {
                _entities.Remove(key);
                foreach (KeyValuePair<TFilter, List<TKey>> query in _queries)
                    query.Value.Remove(key);
            }
        }

        /// <summary>Puts the new entity in place of the old one (a referential entity replaced by the user's copy of it),
        /// in the entities kept and in each filter that showed the old one.</summary>
        public void UpdateEntities(TEntity newEntity, TEntity oldEntity)
        {
            if (newEntity == null)
                return;
            TKey newKey = EntityToKey(newEntity);
            lock (_entities)
            {
                if (oldEntity != null)
                {
                    TKey oldKey = EntityToKey(oldEntity);
                    _entities.Remove(oldKey);
                    foreach (KeyValuePair<TFilter, List<TKey>> query in _queries)
                    {
                        int index = query.Value.IndexOf(oldKey);
                        if (index >= 0 && !query.Value.Contains(newKey))
                            query.Value[index] = newKey;
                        else if (index >= 0)
                            query.Value.RemoveAt(index);
                    }
                }
                _entities[newKey] = newEntity;
            }
        }

        /// <summary>Valid while entities are kept (loaded or added since the last Clear), else Default.</summary>
        public CacheState GetCacheState()
        {
            lock (_entities)
                return _entities.Count > 0 || _queries.Count > 0 || _allLoaded ? CacheState.Valid : CacheState.Default;
        }

        /// <summary>Forgets every entity and filter kept.</summary>
        public virtual void Clear()
        {
            lock (_entities)
            {
                _entities.Clear();
                _queries.Clear();
                _allLoaded = false;
            }
        }

        public void Invalidate() => Clear();

        /// <summary>Forgets the filters loaded, keeping the entities (a filter asked for again is loaded again).</summary>
        public void InvalidateAllQueries()
        {
            lock (_entities)
                _queries.Clear();
        }

        /// <summary>Loads the entities of a filter (override this or the overload giving a result).</summary>
        protected virtual IEnumerable<TEntity> LoadEntities(TFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            BusinessResult<IEnumerable<TEntity>> result = LoadEntities(parameters, loadingKind);
            businessResult = result;
            return result.Value;
        }

        protected virtual BusinessResult<IEnumerable<TEntity>> LoadEntities(TFilter parameters, LoadingKind loadingKind)
        {
            return new BusinessResult<IEnumerable<TEntity>> { Value = Enumerable.Empty<TEntity>() };
        }

        /// <summary>The entities the filter shows among those loaded for it.</summary>
        protected virtual IEnumerable<TEntity> GetDisplayableEntities(IEnumerable<TEntity> values, TFilter parameters) => values;

        /// <summary>The entity of that name among the values (their Name property).</summary>
        protected virtual TEntity GetEntityByName(string name, IEnumerable<TEntity> values)
        {
            PropertyInfo nameProperty = typeof(TEntity).GetProperty("Name");
            return nameProperty == null
                ? null
                : values.FirstOrDefault(e => string.Equals(nameProperty.GetValue(e) as string, name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>The key of an entity: its property marked [Key], else its Id.</summary>
        protected virtual TKey EntityToKey(TEntity entity)
        {
            PropertyInfo key = typeof(TEntity).GetProperties().FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null)
                               ?? typeof(TEntity).GetProperty("Id");
            if (key == null)
                throw new NotSupportedException(typeof(TEntity).FullName + " has no key: its provider must override EntityToKey.");
            return (TKey)key.GetValue(entity);
        }

        private List<TEntity> GetOrLoad(TFilter filter, BusinessResult result)
        {
            lock (_entities)
            {
                foreach (KeyValuePair<TFilter, List<TKey>> query in _queries)
                {
                    if (QueryComparer.PropertiesEqual(query.Key, filter))
                        return query.Value.Where(_entities.ContainsKey).Select(k => _entities[k]).ToList();
                }
            }
            bool byIds = HasIdsToLoad(filter);
            IEnumerable<TEntity> loaded = LoadEntities(filter, byIds ? LoadingKind.IdentifierValues : LoadingKind.QueryKeyValue, out BusinessResult businessResult);
            if (businessResult != null)
                result.Merge(businessResult);
            List<TEntity> entities = (loaded ?? Enumerable.Empty<TEntity>()).ToList();
            if (result.IsSuccess)
                AddEntities(filter, entities);
            return entities;
        }

        private bool KeyEquals(TEntity entity, TKey key) => EqualityComparer<TKey>.Default.Equals(EntityToKey(entity), key);

        private static bool HasIdsToLoad(TFilter filter)
        {
            object ids = typeof(TFilter).GetProperty("IdsToLoad")?.GetValue(filter);
            return ids is System.Collections.IEnumerable items && items.GetEnumerator().MoveNext();
        }

        /// <summary>Sets the filter's IdsToLoad (a set or a list of keys) to the one key; false when it has none.</summary>
        private static bool SetIdsToLoad(TFilter filter, TKey key)
        {
            PropertyInfo ids = typeof(TFilter).GetProperty("IdsToLoad");
            if (ids == null || !ids.CanWrite)
                return false;
            object collection = Activator.CreateInstance(ids.PropertyType.IsInterface ? typeof(List<TKey>) : ids.PropertyType);
            MethodInfo add = collection.GetType().GetMethod("Add", new[] { typeof(TKey) });
            if (add == null)
                return false;
            add.Invoke(collection, new object[] { key });
            ids.SetValue(filter, collection);
            return true;
        }
    }
}
