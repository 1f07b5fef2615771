// Stand-in for the maker's framework class Lanlavik.Configuration.ClientSetupParameters: the "Client" section of the
// setup settings.
namespace Lanlavik.Configuration
{
    public class ClientSetupParameters
    {
        /// <summary>Name of the client configuration used by default.</summary>
        public string ClientConfigurationDefault { get; set; }

        /// <summary>Name of the configuration type used by default (Local, Net...).</summary>
        public string ConfigurationTypeDefault { get; set; }

        /// <summary>Radical of the application whose installed configurations are read.</summary>
        public string RadicalApplication { get; set; }
    }
}
