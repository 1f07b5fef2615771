// Stand-in for the maker's framework class Lanlavik.ServiceModel.ServiceProvider: the services host of the process and its configuration.
// The host registers the service of each contract it serves in process (Register); GetService gives it back, telling the
// listeners registered for the calls (RegisterCallingEvents) which contract is called.
using System;
using System.Collections.Concurrent;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.ServiceModel
{
    public class ServiceProvider : IDisposable
    {
        private readonly ConcurrentDictionary<Type, object> _services;
        private readonly ConcurrentDictionary<IServiceCallingListener, bool> _callingListeners = new ConcurrentDictionary<IServiceCallingListener, bool>();

        public ServiceProvider()
        {
            _services = new ConcurrentDictionary<Type, object>();
        }

        /// <summary>A provider of another configuration, sharing the services registered with the shared instance.</summary>
        public ServiceProvider(string clientConfiguration, ConfigurationType configurationType, ClientContextBase clientContext)
        {
            _services = Instance._services;
            CurrentClientConfiguration = clientConfiguration;
            CurrentConfigurationType = configurationType;
            ClientContext = clientContext;
        }

        public static ServiceProvider Instance { get; } = new ServiceProvider();

        /// <summary>The deployment the process runs in; set by the host at start.</summary>
        public ConfigurationType CurrentConfigurationType { get; set; }

        /// <summary>Name of the client configuration in use.</summary>
        public string CurrentClientConfiguration { get; set; }

        /// <summary>The context passed with each call.</summary>
        public ClientContextBase ClientContext { get; set; }

        /// <summary>Switches to another client configuration; the services are then reached through it.</summary>
        public void ChangeConfig(string clientConfiguration, ConfigurationType configurationType, bool reconnect)
        {
            CurrentClientConfiguration = clientConfiguration;
            CurrentConfigurationType = configurationType;
        }

        /// <summary>Takes again the client configuration of the shared instance (a caller on another thread than the one
        /// that set it up does so before calling a service).</summary>
        public void ChangeConfigWithCurrentConfigOfMainSingleton()
        {
            ChangeConfig(Instance.CurrentClientConfiguration, Instance.CurrentConfigurationType, false);
        }

        /// <summary>Registers the service serving the contract T.</summary>
        public void Register<T>(T service) where T : class
        {
            _services[typeof(T)] = service;
        }

        /// <summary>Registers the class serving the contract: one instance, created on the first call.</summary>
        public void Register(Type contract, Type serviceType)
        {
            ArgumentNullException.ThrowIfNull(contract);
            ArgumentNullException.ThrowIfNull(serviceType);
            if (!contract.IsAssignableFrom(serviceType))
                throw new ArgumentException(serviceType.FullName + " does not implement " + contract.FullName + ".", nameof(serviceType));
            _services[contract] = new Lazy<object>(() => Activator.CreateInstance(serviceType));
        }

        /// <summary>The listener is told of each service called through this provider.</summary>
        public void RegisterCallingEvents(IServiceCallingListener listener)
        {
            _callingListeners[listener] = true;
        }

        /// <summary>The listener is told of the calls no more.</summary>
        public void UnRegisterCallingEvents(IServiceCallingListener listener)
        {
            _callingListeners.TryRemove(listener, out _);
        }

        public T GetService<T>() where T : class
        {
            return (T)GetService(typeof(T));
        }

        /// <summary>The service serving the contract given by its type (a contract named in data, such as a sync task's).</summary>
        public object GetService(Type contract)
        {
            foreach (IServiceCallingListener listener in _callingListeners.Keys)
                listener.OnServiceCalling(contract);
            if (_services.TryGetValue(contract, out object service))
                return service is Lazy<object> created ? created.Value : service;
            throw new InvalidOperationException("No service is registered for the contract " + contract.FullName + ".");
        }

        /// <summary>Ends the use of a provider of another configuration; the services it shares stay registered.</summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
