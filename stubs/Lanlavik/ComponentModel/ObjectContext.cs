// Stand-in for the maker's framework class Lanlavik.ComponentModel.ObjectContext: the objects of one context owner (a
// module, a manager), made from their descriptions on first ask and kept; application-, session-, global- and
// workstation-scoped ones are shared by all contexts.
using System.Collections.Generic;

namespace Lanlavik.ComponentModel
{
    public class ObjectContext : IObjectProvider
    {
        private readonly Dictionary<object, object> _instances = new Dictionary<object, object>();

        /// <summary>The shared objects of the descriptions other than ObjectDescription (which keeps its own).</summary>
        private static readonly Dictionary<object, object> SharedInstances = new Dictionary<object, object>();

        public T InstanceFor<T>(IObjectDescription<T> description) where T : class
        {
            if (description.Scope == ObjectScope.Application || description.Scope == ObjectScope.Session
                || description.Scope == ObjectScope.Global || description.Scope == ObjectScope.Workstation)
            {
                if (description is ObjectDescription<T> objectDescription)
                    return objectDescription.ApplicationInstance;
                lock (SharedInstances)
                {
                    if (!SharedInstances.TryGetValue(description, out object shared))
                    {
                        shared = description.Factory();
                        SharedInstances.Add(description, shared);
                    }
                    return (T)shared;
                }
            }

            lock (_instances)
            {
                if (!_instances.TryGetValue(description, out object instance))
                {
                    instance = description.Factory();
                    _instances.Add(description, instance);
                }
                return (T)instance;
            }
        }
    }
}
