using Lanlavik.Data;
using Lanlavik.ServiceModel.Configuration;
using System.ServiceModel;

namespace Lanlavik.ServiceModel
{
    /// <summary> Static class which give access to specific applicative provider. </summary>
    public static class ServiceProviderHelper
    {
        /// <summary>Gets the local service provider with current client configuration.</summary>
        /// <returns>The local service provider with current client configuration</returns>
        public static ServiceProvider GetLocalServiceProviderWithCurrentConfig()
        {
            // The client context is cloned so that changes made through the local provider do not
            // affect the shared instance's context.
            return new ServiceProvider(ServiceProvider.Instance.CurrentClientConfiguration, ConfigurationType.Local, (ClientContextBase)ServiceProvider.Instance.ClientContext.Clone<Lanlavik.Progiciel.ServiceModel.ClientContext>());
        }
    }
}
