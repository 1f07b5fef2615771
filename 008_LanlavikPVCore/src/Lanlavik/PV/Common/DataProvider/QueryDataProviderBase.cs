using System.Collections.Generic;
using System.Linq;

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

        /// <summary>Keeps the entity for the query key (and by its own key).</summary>
        protected void AddEntityByQueryKey(TQueryKey queryKey, TEntity entity)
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
