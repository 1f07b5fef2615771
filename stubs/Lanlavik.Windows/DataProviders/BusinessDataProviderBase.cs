// Stand-in for the maker's framework class Lanlavik.Data.BusinessDataProviderBase: a data provider of the client. It
// provides the objects of descriptions its users ask for (caches, notifiers, the caches of query results) and the
// services it loads from.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;

namespace Lanlavik.Data
{
    public abstract class BusinessDataProviderBase : DescriptableObjectContextOwnerBase
    {
        private static readonly ConcurrentDictionary<Type, object> ContextDescriptions = new ConcurrentDictionary<Type, object>();
        private readonly ConcurrentDictionary<object, object> _queryCaches = new ConcurrentDictionary<object, object>();

        /// <summary>The service of a contract (an interface), else the provider's own object of that type.</summary>
        public T InstanceOf<T>() where T : class
        {
            return typeof(T).IsInterface ? ServiceProviderHelper<T>.Instance : InstanceFor<T>();
        }

        /// <summary>The provider's own object of that type.</summary>
        public T InstanceFor<T>() where T : class
        {
            return InstanceFor((ObjectDescription<T>)ContextDescriptions.GetOrAdd(typeof(T), _ => new ObjectDescription<T>(ObjectScope.Context)));
        }

        /// <summary>The cache of query results of that description: shared by every provider when its scope is, else this
        /// provider's own; its entities are keyed by their [Key] values.</summary>
        public QueryCache<TKey, TEntity, TCachedQuery> InstanceFor<TKey, TEntity, TCachedQuery>(QueryCacheDescription<TKey, TEntity, TCachedQuery> description)
            where TEntity : class where TCachedQuery : class
        {
            List<QueryCacheEntry<TCachedQuery, TEntity>> entries = description.IsShared
                ? description.SharedEntries
                : (List<QueryCacheEntry<TCachedQuery, TEntity>>)_queryCaches.GetOrAdd(description, _ => new List<QueryCacheEntry<TCachedQuery, TEntity>>());
            return new QueryCache<TKey, TEntity, TCachedQuery>(entries, entity => (TKey)EntityKey.GetKey(entity),
                description.HasAreEquals ? new Func<TCachedQuery, TCachedQuery, bool>(description.AreEquals) : null);
        }
    }
}
