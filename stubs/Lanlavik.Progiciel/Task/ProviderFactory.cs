// Stand-in for the maker's framework: what its provider factories (TaskApplicationProviderFactory, TaskSchedulingApplicationProviderFactory)
// share: the one provider of a kind an application registers at start (its class, created once on first use).
using System;

namespace Lanlavik.Progiciel.Task
{
    public abstract class ProviderFactory<TProvider> where TProvider : class
    {
        private readonly object _lock = new object();
        private Type _providerType;
        private TProvider _provider;

        /// <summary>Registers the application's provider class; it replaces the one registered before.</summary>
        public void Register<T>() where T : TProvider, new()
        {
            lock (_lock)
            {
                _providerType = typeof(T);
                _provider = null;
            }
        }

        /// <summary>The registered provider class; null while none is registered.</summary>
        public Type ProviderType => _providerType;

        /// <summary>The provider, created on first use; null while none is registered.</summary>
        public TProvider Provider
        {
            get
            {
                lock (_lock)
                {
                    if (_provider == null && _providerType != null)
                        _provider = (TProvider)Activator.CreateInstance(_providerType);
                    return _provider;
                }
            }
        }
    }
}
