// Stand-in for the maker's framework class Lanlavik.Data.Query.QueryCacheDescription<TKey, TEntity, TCachedQuery>: the
// cache of the results of a query data provider: the entities loaded for each query, kept as long as its scope says
// (application, session, global and workstation caches are shared by every provider of the description), and how a
// query asked for is matched with a cached one (AreEqualsEvent).
using System.Collections.Generic;
using Lanlavik.ComponentModel;

namespace Lanlavik.Data
{
    public delegate bool QueryEqualsDelegate<in TQuery>(TQuery publicQuery, TQuery cachedQuery);

    public class QueryCacheDescription<TKey, TEntity, TCachedQuery> where TEntity : class where TCachedQuery : class
    {
        /// <summary>A cache of the provider's own (context scope: not shared with other providers).</summary>
        public QueryCacheDescription() : this(ObjectScope.Context)
        {
        }

        public QueryCacheDescription(ObjectScope scope)
        {
            Scope = scope;
        }

        public ObjectScope Scope { get; }

        /// <summary>Whether a query asked for matches a cached one; without a handler, their properties are compared.</summary>
        public event QueryEqualsDelegate<TCachedQuery> AreEqualsEvent;

        internal bool IsShared => Scope == ObjectScope.Application || Scope == ObjectScope.Session
                                  || Scope == ObjectScope.Global || Scope == ObjectScope.Workstation;

        /// <summary>The results of a shared cache.</summary>
        internal List<QueryCacheEntry<TCachedQuery, TEntity>> SharedEntries { get; } = new List<QueryCacheEntry<TCachedQuery, TEntity>>();

        internal bool HasAreEquals => AreEqualsEvent != null;

        internal bool AreEquals(TCachedQuery publicQuery, TCachedQuery cachedQuery) => AreEqualsEvent(publicQuery, cachedQuery);
    }

    /// <summary>A query and the entities loaded for it.</summary>
    public sealed class QueryCacheEntry<TQuery, TEntity>
    {
        public QueryCacheEntry(TQuery query, List<TEntity> entities)
        {
            Query = query;
            Entities = entities;
        }

        public TQuery Query { get; }

        public List<TEntity> Entities { get; }
    }
}
