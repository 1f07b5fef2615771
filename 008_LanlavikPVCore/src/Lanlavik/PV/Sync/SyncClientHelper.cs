using System;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Where the client finds the sync server of a kind of synchronisation: the client configuration installed under the
    /// kind's name (its type and its services' address).
    /// </summary>
    public static class SyncClientHelper
    {
        /// <summary>The installed client configuration of the sync server of that kind (null: none installed).</summary>
        private static InstalledClientConfiguration GetServerConfiguration(TaskPVKind kind)
        {
            return PVContextManager.InstalledClientConfigs.FirstOrDefault(item => string.Equals(item.ConfigurationName, kind.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The address of the sync server of that kind (null: none installed).</summary>
        public static string GetServerAddress(TaskPVKind kind)
        {
            return GetServerConfiguration(kind)?.DefaultMachineAddress;
        }

        /// <summary>How the sync server of that kind is deployed (Undefined: none installed).</summary>
        public static ConfigurationType GetConfigurationType(TaskPVKind kind)
        {
            InstalledClientConfiguration configuration = GetServerConfiguration(kind);
            return configuration == null ? ConfigurationType.Undefined : configuration.ConfigurationType;
        }

        /// <summary>Whether the sync server of that kind is on the local network or online (null: none installed).</summary>
        public static DeploymentKind? GetDeploymentKind(TaskPVKind kind)
        {
            InstalledClientConfiguration configuration = GetServerConfiguration(kind);
            if (configuration == null)
            {
                return null;
            }
            return configuration.ConfigurationType == ConfigurationType.Local ? DeploymentKind.Local : DeploymentKind.Online;
        }

        /// <summary>The services of the sync server of that kind, reached through its installed configuration with the
        /// client's context; the client's own services when none is installed.</summary>
        public static ServiceProvider GetServerServiceProvider(TaskPVKind kind)
        {
            InstalledClientConfiguration configuration = GetServerConfiguration(kind);
            if (configuration == null)
            {
                return ServiceProvider.Instance;
            }
            return new ServiceProvider(configuration.ConfigurationName, configuration.ConfigurationType, ServiceProvider.Instance.ClientContext);
        }
    }
}
