/*
 * Switches the client between its saved, default and local service configurations and stores the
 * last choice in DeploymentParameters.Default.LastDeployment. The query properties compare
 * PVContextManager's current configuration name and type with the default values or the stored
 * ones. Every load path goes through LoadConfig, which calls ServiceProvider.Instance.ChangeConfig
 * only when the name or the type differs from the current one. Loading the default or local
 * configuration then re-sends the signed-in user's token through ClientAuthenticateToken.
 * IsLocalConfigInstalled briefly switches to the local configuration to read its install state,
 * then restores the previous one.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Startup;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using System;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Manager for Dynamic Deployment
    /// </summary>
    public static class DynamicDeploymentManager
    {
        /// <summary>
        /// Indicates if a dynamic deployment configuration is saved
        /// </summary>
        public static bool HasSavedConfig
        {
            get
            {
                // The stored settings are reloaded before each read, so values written by
                // SaveCurrentConfig or DeleteSavedConfig are seen. A saved config needs both a
                // non-empty name and a type.
                DeploymentParameters.Default.LastDeployment.Reload();
                return !string.IsNullOrEmpty(DeploymentParameters.Default.LastDeployment.ClientConfiguration) &&
                       DeploymentParameters.Default.LastDeployment.ConfigurationType != null;
            }
        }

        /// <summary>
        /// Indicates if the current configuration loaded is the default one
        /// </summary>
        public static bool IsCurrentConfigDefault
        {
            get
            {
                // Both parts must match: the name is compared ordinally, so case matters, and the
                // type must equal the default type.
                return string.Equals(PVContextManager.CurrentClientConfiguration, PVContextManager.DefaultClientConfigName, StringComparison.Ordinal)
                    && PVContextManager.CurrentConfigurationType == PVContextManager.DefaultConfigurationType;
            }
        }

        /// <summary>
        /// Indicates if the current configuration loaded is local
        /// </summary>
        public static bool IsCurrentConfigLocal
        {
            get
            {
                // The local configuration uses the same name as the default one, so only the type
                // tells them apart.
                return string.Equals(PVContextManager.CurrentClientConfiguration, PVContextManager.DefaultClientConfigName, StringComparison.Ordinal)
                    && PVContextManager.CurrentConfigurationType == ConfigurationType.Local;
            }
        }

        /// <summary>
        /// Indicates if the saved configuration is the default one
        /// </summary>
        public static bool IsSavedConfigDefault
        {
            get
            {
                if (!HasSavedConfig)
                {
                    return false;
                }
                // ConfigurationType.Value cannot throw here, because HasSavedConfig returned true
                // only when the type is not null.
                return string.Equals(DeploymentParameters.Default.LastDeployment.ClientConfiguration, PVContextManager.DefaultClientConfigName, StringComparison.Ordinal)
                    && DeploymentParameters.Default.LastDeployment.ConfigurationType.Value == PVContextManager.DefaultConfigurationType;
            }
        }

        /// <summary>
        /// Indicates if the local configuration is installed
        /// </summary>
        public static bool IsLocalConfigInstalled
        {
            get
            {
                if (!IsCurrentConfigLocal)
                {
                    // The current name and type are captured before LoadLocalConfig replaces them,
                    // so the finally block can switch back.
                    ConfigurationType currentConfigType = PVContextManager.CurrentConfigurationType;
                    string currentClientConfiguration = PVContextManager.CurrentClientConfiguration;
                    LoadLocalConfig();
                    try
                    {
                        return PVContextManager.IsApplicationInstalled;
                    }
                    finally
                    {
                        // The finally block runs after the install state has been read. The caller
                        // gets the local value while the earlier configuration is restored.
                        // LoadConfig does not re-authenticate, so the token is refreshed here only
                        // when the restored configuration is the default.
                        LoadConfig(currentClientConfiguration, currentConfigType);
                        if (IsCurrentConfigDefault)
                        {
                            ClientAuthenticateToken();
                        }
                    }
                }
                else
                {
                    return PVContextManager.IsApplicationInstalled;
                }
            }
        }

        /// <summary>
        /// Deletes the saved configuration
        /// </summary>
        public static void DeleteSavedConfig()
        {
            if (DeploymentParameters.Default != null && DeploymentParameters.Default.LastDeployment != null)
            {
                // Clearing both fields makes HasSavedConfig return false on its next reload.
                DeploymentParameters.Default.LastDeployment.ClientConfiguration = null;
                DeploymentParameters.Default.LastDeployment.ConfigurationType = null;
                DeploymentParameters.Default.LastDeployment.Save();
            }
        }

        /// <summary>
        /// Load the saved configuration
        /// </summary>
        public static void LoadSavedConfig()
        {
            if (HasSavedConfig)
            {
                LoadConfig(DeploymentParameters.Default.LastDeployment.ClientConfiguration, DeploymentParameters.Default.LastDeployment.ConfigurationType.Value);
            }
        }

        /// <summary>
        /// Load the default configuration
        /// </summary>
        public static void LoadDefaultConfig()
        {
            LoadConfig(PVContextManager.DefaultClientConfigName, PVContextManager.DefaultConfigurationType);

            // Update the token of the ClientContext.AuthenticateUser
            ClientAuthenticateToken();
        }

        /// <summary>
        /// Load the local configuration
        /// </summary>
        public static void LoadLocalConfig()
        {
            LoadConfig(PVContextManager.DefaultClientConfigName, ConfigurationType.Local);

            // Update the token of the ClientContext.AuthenticateUser
            ClientAuthenticateToken();
        }

        private static void ClientAuthenticateToken()
        {
            var clientContext = ClientContext.Current;

            // With no signed-in user there is no domain to build the token request from, so
            // nothing is sent.
            if (clientContext.AuthenticatedUser == null)
            {
                return;
            }

            var provider = new ObjectProvider();

            // The request reuses the current user's domain id and the client id, and asks for a
            // refresh token. The access token is read through the same ObjectProvider that
            // resolves the authentication service below.
            var newTokenInfo
                = new ClientAuthenticationInfo
                {
                    DomainId = clientContext.AuthenticatedUser.Domain.Id,
                    ClientId = clientContext.ClientId,
                    UseRefreshToken = true,
                    AccessToken = PVContextManager.ReadAccessToken(provider)
                };

            var authenticationProvider = provider.InstanceFor<IAuthentication>(IProvidersHelper.IAuthenticationDescription);

            // Any exception from Authenticate is swallowed, so callers get no sign that
            // re-authentication failed.
            try
            {
                authenticationProvider.Authenticate(newTokenInfo);
            }
            catch
            {
                // Do not display authentication error at the start of the application
            }
        }

        private static void LoadConfig(string clientConfiguration, ConfigurationType configurationType)
        {
            // Example: if the current configuration is the default name with type Local,
            // LoadDefaultConfig calls ChangeConfig only when DefaultConfigurationType is not
            // Local. Otherwise the call does nothing.
            if (!string.Equals(clientConfiguration, PVContextManager.CurrentClientConfiguration, StringComparison.Ordinal) ||
                configurationType != PVContextManager.CurrentConfigurationType)

            {
                ServiceProvider.Instance.ChangeConfig(clientConfiguration, configurationType, true);
            }
        }

        /// <summary>
        /// Save the current configuration
        /// </summary>
        public static void SaveCurrentConfig()
        {
            if (DeploymentParameters.Default != null && DeploymentParameters.Default.LastDeployment != null)
            {
                // The values come from ServiceProvider.Instance, which ChangeConfig updates,
                // rather than from PVContextManager.
                DeploymentParameters.Default.LastDeployment.ClientConfiguration = ServiceProvider.Instance.CurrentClientConfiguration;
                DeploymentParameters.Default.LastDeployment.ConfigurationType = ServiceProvider.Instance.CurrentConfigurationType;
                DeploymentParameters.Default.Save();
            }
        }

        /// <summary>
        /// An empty subclass of DescriptableObjectContextOwnerBase. ClientAuthenticateToken uses it
        /// as the provider for ReadAccessToken and for resolving IAuthentication.
        /// </summary>
        class ObjectProvider : DescriptableObjectContextOwnerBase
        {
        }
    }
}
