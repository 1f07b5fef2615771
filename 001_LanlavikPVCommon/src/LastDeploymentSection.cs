using System.Configuration;
using Lanlavik.Configuration;
using Lanlavik.Progiciel.Configuration;
using Lanlavik.ServiceModel.Configuration;


namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Section de paramètres du dernier déploiement
    /// </summary>
    [SettingsGroupName("Default.LastDeployment")]
    [SettingsProvider(typeof(ApplicationIHMProvider))]
    public class LastDeploymentSection
        : ParameterSectionBase
    {
        /// <summary>
        /// Configuration client du dernier déploiement
        /// </summary>
        [SettingValue]
        public string ClientConfiguration
        {
            // The indexer is untyped. The name "ClientConfiguration" must match this property
            // name.
            get
            {
                return (string)this["ClientConfiguration"];
            }
            set
            {
                this["ClientConfiguration"] = value;
            }
        }

        /// <summary>
        ///     Gets the "ClientConfiguration" field information
        /// </summary>
        public ParameterPropertyInfo ClientConfigurationProperty
        {
            // Built once on first access and then reused.
            get
            {
                if (_clientConfigurationProperty == null)
                {
                    _clientConfigurationProperty = new ParameterPropertyInfo(Properties["ClientConfiguration"]);
                }
                return _clientConfigurationProperty;
            }
        }

        private ParameterPropertyInfo _clientConfigurationProperty;

        /// <summary>
        /// Type de configuration du dernier déploiement
        /// </summary>
        [SettingValue]
        public ConfigurationType? ConfigurationType
        {
            // Stored as a nullable value, so no type configured yet reads as null.
            get
            {
                return (ConfigurationType?)this["ConfigurationType"];
            }
            set
            {
                this["ConfigurationType"] = value;
            }
        }

        /// <summary>
        ///     Gets the "ConfigurationType" field information
        /// </summary>
        public ParameterPropertyInfo ConfigurationTypeProperty
        {
            // Built once on first access and then reused.
            get
            {
                if (_configurationTypeProperty == null)
                {
                    _configurationTypeProperty = new ParameterPropertyInfo(Properties["ConfigurationType"]);
                }
                return _configurationTypeProperty;
            }
        }

        private ParameterPropertyInfo _configurationTypeProperty;

/// <summary> Constructeur de base </summary>
        public LastDeploymentSection()
        {
        }

        /// <summary> Constructeur de base </summary>
        /// <param name="owner"> Conteneur</param>
        public LastDeploymentSection(ParameterSectionBase owner)
            : base(owner)
        {
        }
    }
}
