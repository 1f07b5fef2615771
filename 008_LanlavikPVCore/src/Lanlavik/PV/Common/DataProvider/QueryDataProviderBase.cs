using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.DataProvider
{
    /// <summary>
    /// A data provider of lookup entities kept by key (<see cref="DataProviderBase{TKey, TEntity, TFilter}"/>) that also
    /// keeps them by a query key, the key of what they were loaded for (the regions of a country or of a first-level
    /// region): the entities of a query key come from what is kept (TryGetQueryKey) until the provider is cleared.
    /// </summary>
    public abstract class QueryDataProviderBase<TQueryKey, TEntity, TKey, TFilter> : DataProviderBase<TKey, TEntity, TFilter>
        where TEntity : class where TFilter : class
    {
        private readonly Dictionary<TQueryKey, List<TEntity>> _entitiesByQueryKey = new Dictionary<TQueryKey, List<TEntity>>();

        /// <summary>The entities kept for the query key (none when nothing is kept for it).</summary>
        protected IEnumerable<TEntity> TryGetQueryKey(TQueryKey queryKey)
        {
            lock (_entitiesByQueryKey)
            {
                if (queryKey != null && _entitiesByQueryKey.TryGetValue(queryKey, out List<TEntity> entities))
                {
                    return entities.ToList();
                }
            }
            return Enumerable.Empty<TEntity>();
        }

        /// <summary>Keeps the entity for the query key (and by its own key); the loading lists fill the cache with it.</summary>
        public void AddEntityByQueryKey(TQueryKey queryKey, TEntity entity)
        {
            if (queryKey == null || entity == null)
            {
                return;
            }
            lock (_entitiesByQueryKey)
            {
                if (!_entitiesByQueryKey.TryGetValue(queryKey, out List<TEntity> entities))
                {
                    entities = new List<TEntity>();
                    _entitiesByQueryKey.Add(queryKey, entities);
                }
                if (!entities.Contains(entity))
                {
                    entities.Add(entity);
                }
            }
            AddEntity(entity);
        }

        /// <summary>
        /// The entities of the query key: those kept for it, else those the filter loads, kept for it from then on. A
        /// filter searching a text typed (its FilterValue) is loaded each time and not kept. Null when the load gives
        /// none.
        /// </summary>
        public IEnumerable<TEntity> GetEntitiesByQueryKey(TQueryKey queryKey, TFilter filter, out BusinessResult businessResult)
        {
            bool search = filter is LookupFilterBase lookupFilter && !string.IsNullOrEmpty(lookupFilter.FilterValue);
            if (!search)
            {
                List<TEntity> kept = TryGetQueryKey(queryKey).ToList();
                if (kept.Count > 0)
                {
                    businessResult = new BusinessResult();
                    return GetDisplayableEntities(kept, filter).ToList();
                }
            }
            IEnumerable<TEntity> loaded = LoadEntities(filter, search ? LoadingKind.Search : LoadingKind.QueryKeyValue, out businessResult);
            if (loaded == null)
            {
                return null;
            }
            List<TEntity> entities = loaded.ToList();
            if (!search && (businessResult == null || businessResult.IsSuccess))
            {
                foreach (TEntity entity in entities)
                {
                    AddEntityByQueryKey(queryKey, entity);
                }
            }
            return GetDisplayableEntities(entities, filter).ToList();
        }

        /// <summary>Forgets every entity kept, by key and by query key.</summary>
        public override void Clear()
        {
            lock (_entitiesByQueryKey)
            {
                _entitiesByQueryKey.Clear();
            }
            base.Clear();
        }
    }
}
