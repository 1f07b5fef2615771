using System;
using System.IO;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Core.Server.Start;

namespace Lanlavik.PV.Client
{
    /// <summary>
    /// The Local configuration serves the server's services in the client's process with the server's start (007's
    /// ServerStart): it runs the server's application, then its contract search registers each service for its contract
    /// with ServiceProvider.Instance, where the modules' ServiceProviderHelper&lt;I...&gt;.Instance finds them.
    /// </summary>
    public static class LocalServer
    {
        /// <summary>The server's application (007's PVServiceApplication), loaded by name as the service host loads it.</summary>
        public static ServiceApplication CreateServerApplication()
        {
            return ServerStart.CreateApplication()
                ?? throw new TypeLoadException(ServerStart.ApplicationTypeName + " is not in the server's services library.");
        }

        /// <summary>Hands the server's settings (its appsettings.json, beside the program) on to the services that read
        /// them, runs the server's application, then registers its services for their contracts.</summary>
        public static ServiceRegistration Start(ServiceApplication server)
        {
            ServerStart.Configure(ServerStart.LoadSettings());
            return ServerStart.Start(server, TextWriter.Null);
        }
    }
}
