using Lanlavik.ComponentModel;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.DataProvider
{
    /// <summary>
    /// The product's query data provider of lookups: the query asked for is the one kept in the cache (the provider
    /// strips from its copy what must not split the cache, in ConvertToCachedQuery, and compares the rest in its
    /// QueryCacheDescription's AreEqualsEvent); LoadData loads the entities of a query from the server.
    /// ContextDescription gives the provider of the screen's context (its Description), ApplicationDescription one
    /// provider for the whole application (the loading lists fill it once for every screen).
    /// </summary>
    public abstract class QueryPVDataProviderBase<TProvider, TKey, TEntity, TFilter> : QueryBusinessDataProviderBase<TProvider, TKey, TEntity, TFilter, TFilter>
        where TProvider : class where TEntity : class where TFilter : class
    {
        public static QueryBusinessDataProviderDescription<TProvider, TKey, TEntity, TFilter> ContextDescription => Description;

        public static readonly QueryBusinessDataProviderDescription<TProvider, TKey, TEntity, TFilter> ApplicationDescription =
            new QueryBusinessDataProviderDescription<TProvider, TKey, TEntity, TFilter>(ObjectScope.Application);
    }
}
