// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.ConfigurationDeployment: what the deployment
// tells of the application, set by the host at start.
namespace Lanlavik.ServiceModel.Configuration
{
    public static class ConfigurationDeployment
    {
        public static ApplicationInformations ApplicationInformations { get; set; } = new ApplicationInformations();

        /// <summary>The configurations installed for that application radical: the deployment's (<see cref="ConfigDeployment"/>).</summary>
        public static InstalledClientConfigurationsCollection GetInstalledClientConfigurations(string radicalApplication)
        {
            return ConfigDeployment.GetInstalledClientConfigurations(radicalApplication);
        }
    }
}
