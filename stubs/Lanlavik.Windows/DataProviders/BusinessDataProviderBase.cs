// Stand-in for the maker's framework class Lanlavik.Data.BusinessDataProviderBase: a data provider of the client. It
// provides the objects of descriptions its users ask for (caches, notifiers) and the services it loads from.
using System;
using System.Collections.Concurrent;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;

namespace Lanlavik.Data
{
    public abstract class BusinessDataProviderBase : DescriptableObjectContextOwnerBase
    {
        private static readonly ConcurrentDictionary<Type, object> ContextDescriptions = new ConcurrentDictionary<Type, object>();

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
    }
}
