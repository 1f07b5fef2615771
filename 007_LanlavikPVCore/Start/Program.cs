using System;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Server.Start
{
    public static class Program
    {
        /// <summary>
        /// Starts the legacy server as its host does, with the settings of appsettings.json beside the program, and says what
        /// it registered. Exit code 2: the application could not be loaded.
        /// </summary>
        public static int Main()
        {
            ServerStart.Configure(ServerStart.LoadSettings());

            ServiceApplication application = ServerStart.CreateApplication();
            if (application == null)
            {
                Console.Error.WriteLine(ServerStart.ApplicationTypeName + " is not in the services' library: the server cannot start.");
                return 2;
            }

            ServerStart.Start(application, Console.Out);
            return 0;
        }
    }
}
