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

        /// <summary>Address of the sign-in service that issues the access tokens.</summary>
        public string TokenIssuerAddress { get; set; } = "http://127.0.0.1:5190";

        /// <summary>Folder of the user's application files (settings, downloaded traces).</summary>
        public string ApplicationParamsDirectoryPath { get; set; } =
            System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Lanlavik");
    }
}
