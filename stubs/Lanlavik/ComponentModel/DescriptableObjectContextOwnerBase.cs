// Stand-in for the maker's framework class Lanlavik.ComponentModel.DescriptableObjectContextOwnerBase: a context owner
// that makes and keeps the objects of descriptions (its own ones; application-, session-, global- and workstation-scoped ones are shared by all owners).
using System.Collections.Generic;

namespace Lanlavik.ComponentModel
{
    public abstract class DescriptableObjectContextOwnerBase : IObjectProvider
    {
        private readonly Dictionary<object, object> _instances = new Dictionary<object, object>();

        public T InstanceFor<T>(ObjectDescription<T> description) where T : class
        {
            if (description.Scope == ObjectScope.Application || description.Scope == ObjectScope.Session
                || description.Scope == ObjectScope.Global || description.Scope == ObjectScope.Workstation)
                return description.ApplicationInstance;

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
