// Stand-in for the maker's framework class Lanlavik.ServiceModel.ServiceProvider: the services host of the process and its configuration.
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.ServiceModel
{
    public class ServiceProvider
    {
        public static ServiceProvider Instance { get; } = new ServiceProvider();

        /// <summary>The deployment the process runs in; set by the host at start.</summary>
        public ConfigurationType CurrentConfigurationType { get; set; }
    }
}
