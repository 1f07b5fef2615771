using Lanlavik.Configuration;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Static store of the application's deployment mode, used to select the appropriate
    /// service configuration when executing services client-side.
    /// </summary>
    public static class DeploymentMode
    {
        /// <summary>
        /// Gets or sets a value that overrides the deployment mode read from application settings.
        /// </summary>
        public static ConfigurationType? OverrideConfigType { get; set; }

        /// <summary>
        /// Gets the configured deployment mode. Returns the <see cref="OverrideConfigType"/> value
        /// when set; otherwise reads from application settings as an enum value
        /// (<see cref="ConfigurationType.Local"/>, <see cref="ConfigurationType.Network"/>,
        /// or <see cref="ConfigurationType.FullAzureHosted"/>).
        /// </summary>
        public static ConfigurationType ConfigType
        {
            get
            {
                // The override wins over settings, so setting it once redirects every mode check
                // in the process; clearing it to null returns to the setting.
                if (OverrideConfigType.HasValue)
                {
                    return OverrideConfigType.Value;
                }
                else
                {
                    // Parsing ignores case, so "local" and "Local" both match; an unknown name
                    // throws ArgumentException on every read, since the result is not cached.
                    return (ConfigurationType)System.Enum.Parse(typeof(ConfigurationType), SetupParameters.Default.Service.DefaultConsumeConfigurationType, true);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is in full-Azure (FAH) deployment mode.
        /// </summary>
        public static bool isFAH
        {
            get
            {
                // Each of these flags re-reads ConfigType, so a change to the override or the
                // setting takes effect on the next access.
                return ConfigType == ConfigurationType.FullAzureHosted;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is in local (2-tier) deployment mode.
        /// </summary>
        public static bool isLocal
        {
            get
            {
                return ConfigType == ConfigurationType.Local;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is in network (3-tier) deployment mode.
        /// </summary>
        public static bool isReseau
        {
            get
            {
                return ConfigType == ConfigurationType.Network;
            }
        }
    }
}
