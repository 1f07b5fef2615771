// Stand-in for the maker's framework class Lanlavik.Data.BusinessDataProviderDescription<T>: the description of a data
// provider (how long the provider, and so its cache, lives).
using Lanlavik.ComponentModel;

namespace Lanlavik.Data
{
    public class BusinessDataProviderDescription<T> : ObjectDescription<T> where T : class
    {
        public BusinessDataProviderDescription(ObjectScope scope) : base(scope)
        {
        }
    }

    /// <summary>The description of a query data provider, with the description of the cache of its query results.</summary>
    public class QueryBusinessDataProviderDescription<T, TKey, TEntity, TCachedQuery> : BusinessDataProviderDescription<T>
        where T : class where TEntity : class where TCachedQuery : class
    {
        public QueryBusinessDataProviderDescription(ObjectScope scope) : base(scope)
        {
        }

        /// <summary>The cache of the query results (one per provider when none is set).</summary>
        public QueryCacheDescription<TKey, TEntity, TCachedQuery> QueryCacheDescription { get; set; }
    }

    /// <summary>The description of a query data provider whose public queries are of their own type (kept as cached
    /// queries of the other).</summary>
    public class QueryBusinessDataProviderDescription<T, TKey, TEntity, TPublicQuery, TCachedQuery> : QueryBusinessDataProviderDescription<T, TKey, TEntity, TCachedQuery>
        where T : class where TEntity : class where TPublicQuery : class where TCachedQuery : class
    {
        public QueryBusinessDataProviderDescription(ObjectScope scope) : base(scope)
        {
        }
    }
}
