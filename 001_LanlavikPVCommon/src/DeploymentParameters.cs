using System;
using System.Configuration;
using Lanlavik.IC.Common;


namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Contient les paramètres de déploiement
    /// </summary>
    [SettingsGroupName("Default")]
    public class DeploymentParameters
        : Configuration.ParameterSectionBase
    {
        /// <summary>
        /// Get the current default instance
        /// </summary>
        public static DeploymentParameters Default
        {
            // defaultInstance is ThreadStatic, so each thread builds and keeps its own
            // synchronized instance.
            get
            {
                if (defaultInstance == null)
                    defaultInstance = SettingsBase.Synchronized(new DeploymentParameters()) as DeploymentParameters;

                return defaultInstance;
            }
        }

        /// <summary>
        /// Instance par défaut des paramètres de déploiement
        /// </summary>
        [ThreadStatic]
        private static DeploymentParameters defaultInstance;

        /// <summary>
        /// Contient l'accès à la section LastDeployment
        /// </summary>
        private LastDeploymentSection _lastDeployment;

        /// <summary>
        /// Get the "LastDeployment" subsection
        /// </summary>
        public LastDeploymentSection LastDeployment
        {
            // Created on first access and bound to this section as its owner.
            get
            {
                if (_lastDeployment == null)
                {
                    _lastDeployment = new LastDeploymentSection(this);
                }
                return _lastDeployment;
            }
        }
    }
}
