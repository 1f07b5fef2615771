// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.UILookupModuleOnePass: a lookup module whose entities
// are loaded all at once (LoadEntities, with the module's filter) and kept in the cache its description names, in the
// scope the description gives: the next lookups of that scope take them from the cache.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public abstract class UILookupModuleOnePass<TModule, TEntity, TKey, TFilter>
        : UILookupModuleBase<TModule, TEntity, EntityViewBase<TEntity>, TKey, TFilter, EntityViewBase<TFilter>>
        where TEntity : class where TFilter : class
    {
        private readonly CacheDescription<TKey, TEntity> _cacheDescription;

        protected UILookupModuleOnePass(CacheDescription<TKey, TEntity> cacheDescription)
        {
            _cacheDescription = cacheDescription;
        }

        /// <summary>The cache of the entities loaded (none without a description).</summary>
        protected Cache<TKey, TEntity> EntitiesCache => _cacheDescription == null ? null : InstanceFor(_cacheDescription);

        /// <summary>The entities of the cache once filled; else those LoadEntities gives, put in the cache.</summary>
        protected override IEnumerable<TEntity> LoadItems()
        {
            Cache<TKey, TEntity> cache = EntitiesCache;
            if (cache != null && cache.State != CacheState.Default)
                return cache.Values;
            List<TEntity> entities = (LoadEntities() ?? Enumerable.Empty<TEntity>()).ToList();
            if (cache != null)
            {
                foreach (TEntity entity in entities)
                    cache.Add(EntityToKey(entity), entity);
                cache.State = CacheState.All;
            }
            return entities;
        }

        /// <summary>The entity of a key, from the cache when it holds it.</summary>
        protected override TEntity KeyToEntity(TKey key)
        {
            Cache<TKey, TEntity> cache = EntitiesCache;
            if (key != null && cache != null && cache.TryGetValue(key, out TEntity entity))
                return entity;
            return base.KeyToEntity(key);
        }
    }

    /// <summary>A one-pass lookup module loading its entities with no filter.</summary>
    public abstract class UILookupModuleOnePass<TModule, TEntity, TKey>
        : UILookupModuleOnePass<TModule, TEntity, TKey, LookupParamsEmpty>
        where TEntity : class
    {
        protected UILookupModuleOnePass(CacheDescription<TKey, TEntity> cacheDescription)
            : base(cacheDescription)
        {
        }
    }
}
