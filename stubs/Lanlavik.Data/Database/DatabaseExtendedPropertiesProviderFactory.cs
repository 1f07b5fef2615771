// Stand-in for the maker's framework class Lanlavik.Data.DatabaseExtendedPropertiesProviderFactory: the provider of the
// databases' extended properties an application registers at start (its class, created once on first use).
using System;

namespace Lanlavik.Data
{
    public sealed class DatabaseExtendedPropertiesProviderFactory
    {
        private readonly object _lock = new object();
        private Type _providerType;
        private IDatabaseExtendedPropertiesProvider _provider;

        public static DatabaseExtendedPropertiesProviderFactory Instance { get; } = new DatabaseExtendedPropertiesProviderFactory();

        /// <summary>Registers the application's provider class; it replaces the one registered before.</summary>
        public void Register<T>() where T : IDatabaseExtendedPropertiesProvider, new()
        {
            lock (_lock)
            {
                _providerType = typeof(T);
                _provider = null;
            }
        }

        /// <summary>The provider, created on first use; null while none is registered.</summary>
        public IDatabaseExtendedPropertiesProvider Provider
        {
            get
            {
                lock (_lock)
                {
                    if (_provider == null && _providerType != null)
                        _provider = (IDatabaseExtendedPropertiesProvider)Activator.CreateInstance(_providerType);
                    return _provider;
                }
            }
        }
    }
}
