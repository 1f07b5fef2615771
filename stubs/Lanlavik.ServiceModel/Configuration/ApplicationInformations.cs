// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.ApplicationInformations: name and versions of the deployed application.
namespace Lanlavik.ServiceModel.Configuration
{
    public class ApplicationInformations
    {
        public string ApplicationName { get; set; }

        public string Version { get; set; }

        /// <summary>The highest database version the application runs on.</summary>
        public string VersionBaseMax { get; set; }

        public string VersionBaseMin { get; set; }

        /// <summary>The version of the smartphone synchronisation format the server speaks.</summary>
        public string MobileSynchroVersion { get; set; }

        /// <summary>The highest version of the smartphone synchronisation format the server reads.</summary>
        public string MobileSynchroMaxVersion { get; set; }
    }
}
