// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.ConfigurationDeployment: what the deployment
// tells of the application, set by the host at start; the deployment of a client configuration from a deployment folder
// (its client settings file, whose installed configurations ConfigDeployment reads).
using System;
using System.IO;
using Lanlavik.Configuration;

namespace Lanlavik.ServiceModel.Configuration
{
    public sealed class ConfigurationDeployment
    {
        private ConfigurationDeployment()
        {
        }

        public static ConfigurationDeployment Instance { get; } = new ConfigurationDeployment();

        public static ApplicationInformations ApplicationInformations { get; set; } = new ApplicationInformations();

        /// <summary>The configurations installed for that application radical: the deployment's (<see cref="ConfigDeployment"/>).</summary>
        public static InstalledClientConfigurationsCollection GetInstalledClientConfigurations(string radicalApplication)
        {
            return ConfigDeployment.GetInstalledClientConfigurations(radicalApplication);
        }

        /// <summary>
        /// Deploys the client configuration of the application from the deployment folder (%version% in it standing for the
        /// application's version): the folder's client settings file replaces the client's; the application must then have a
        /// configuration installed.
        /// </summary>
        public void DeployClientConfiguration(string radicalApplication, string deploymentFolder)
        {
            string folder = deploymentFolder.Replace("%version%", ApplicationInformations.Version, StringComparison.OrdinalIgnoreCase);
            File.Copy(Path.Combine(folder, Path.GetFileName(SetupParameters.SettingsFile)), SetupParameters.SettingsFile, true);
            if (ConfigDeployment.GetInstalledClientConfigurations(radicalApplication).Count == 0)
                throw new InvalidOperationException("No client configuration of " + radicalApplication + " is installed from " + folder + ".");
        }
    }
}
