using Lanlavik.Data;

namespace Lanlavik.PV.Common.DataProvider
{
    /// <summary>
    /// The product's query data provider of lookups: the query asked for is the one kept in the cache (the provider
    /// strips from its copy what must not split the cache, in ConvertToCachedQuery, and compares the rest in its
    /// QueryCacheDescription's AreEqualsEvent); LoadData loads the entities of a query from the server.
    /// </summary>
    public abstract class QueryPVDataProviderBase<TProvider, TKey, TEntity, TFilter> : QueryBusinessDataProviderBase<TProvider, TKey, TEntity, TFilter, TFilter>
        where TProvider : class where TEntity : class where TFilter : class
    {
    }
}
