// Stand-in for the maker's framework class Lanlavik.Data.FullCachedBusinessDataProviderBase<TProvider, TKey, TEntity>: a data
// provider whose entities are all loaded at once (LoadEntities) into the cache its GetCacheDescription describes, on the
// first request; every request after it is served from the cache, an entity found there by its key.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;

namespace Lanlavik.Data
{
    public abstract class FullCachedBusinessDataProviderBase<TProvider, TKey, TEntity> : BusinessDataProviderBase
        where TProvider : class where TEntity : class
    {
        /// <summary>The provider's description (one provider per context).</summary>
        public static readonly BusinessDataProviderDescription<TProvider> Description = new BusinessDataProviderDescription<TProvider>(ObjectScope.Context);

        /// <summary>The description of the cache the entities are kept in (how long it lives).</summary>
        protected abstract CacheDescription<TKey, TEntity> GetCacheDescription();

        /// <summary>Loads every entity.</summary>
        protected abstract BusinessResult<IEnumerable<TEntity>> LoadEntities();

        /// <summary>Every entity, loaded on the first request; a failed load is given back and nothing is kept.</summary>
        public BusinessResult<IEnumerable<TEntity>> GetEntities()
        {
            Cache<TKey, TEntity> cache = InstanceFor(GetCacheDescription());
            lock (cache)
            {
                if (cache.State != CacheState.All)
                {
                    BusinessResult<IEnumerable<TEntity>> loaded = LoadEntities();
                    if (!loaded.IsSuccess)
                        return loaded;
                    cache.Clear();
                    cache.Add(loaded.Value ?? Enumerable.Empty<TEntity>());
                    cache.State = CacheState.All;
                }
                return new BusinessResult<IEnumerable<TEntity>>(cache.Values);
            }
        }

        /// <summary>The entity of the key (null when none has it), the entities being loaded first when they are not.</summary>
        public BusinessResult<TEntity> KeyToEntity(TKey key)
        {
            var result = new BusinessResult<TEntity>();
            BusinessResult<IEnumerable<TEntity>> entities = GetEntities();
            result.Merge(entities);
            if (entities.IsSuccess)
                result.Value = InstanceFor(GetCacheDescription()).Get(key);
            return result;
        }
    }
}
