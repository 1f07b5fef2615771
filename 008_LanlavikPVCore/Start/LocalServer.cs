using System;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Client
{
    /// <summary>
    /// The Local configuration serves the server's services in the client's process, as the server's host does: it starts
    /// the server's application, then its contract search registers each service for its contract with
    /// ServiceProvider.Instance, where the modules' ServiceProviderHelper&lt;I...&gt;.Instance finds them.
    /// </summary>
    public static class LocalServer
    {
        /// <summary>The server's application (007), loaded by name as the service host loads it.</summary>
        public const string ServerApplicationTypeName = "Lanlavik.PV.Core.PVServiceApplication";

        /// <summary>The server's application, made as the service host makes it.</summary>
        public static ServiceApplication CreateServerApplication()
        {
            Type serverType = typeof(ISettingsService).Assembly.GetType(ServerApplicationTypeName, true);
            return (ServiceApplication)Activator.CreateInstance(serverType);
        }

        /// <summary>Runs the server's application, then registers its services for their contracts.</summary>
        public static ServiceRegistration Start(ServiceApplication server)
        {
            server.Run();
            return server.RegisterServices();
        }
    }
}
