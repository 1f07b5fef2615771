using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Startup;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Authentication;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// The mobility mode the client runs in (online on the central data, offline on a local copy, on a mobile device...),
    /// set once the client has started and read by the screens that offer or withhold a function in a mode.
    /// </summary>
    public static class OrganismMobilityModeManager
    {
        /// <summary>The mode the client runs in.</summary>
        public static OrganismMobilityMode CurrentMode { get; set; }

        /// <summary>Whether the local copy of the data the offline modes work on is initialised.</summary>
        public static bool IsLocalInitialized { get; set; }

        /// <summary>
        /// Changes the mode the client runs in: the mobility mode works on the local configuration (the local services),
        /// the others on the default one. The configuration reached may be saved as the one to start on, and the user
        /// signed in again on it (silently, through the start manager given, on the client context's domain and data
        /// set). The value is whether the mode changed.
        /// </summary>
        public static BusinessResult<bool> ChangeModeTo(OrganismMobilityMode mode, bool saveConfiguration, bool authenticate, bool needInitializeDomain, StartupManager startupManager)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            if (mode == OrganismMobilityMode.Mobility)
            {
                DynamicDeploymentManager.LoadLocalConfig();
            }
            else
            {
                DynamicDeploymentManager.LoadDefaultConfig();
            }
            if (saveConfiguration)
            {
                DynamicDeploymentManager.SaveCurrentConfig();
            }
            if (authenticate)
            {
                ClientContext context = ClientContext.Current;
                ByCodeAuthenticationInfo authenticationInfo = new ByCodeAuthenticationInfo
                {
                    AuthenticationInfo = new ClientAuthenticationInfo { ClientId = context.ClientId, DomainId = context.DomainId },
                    DomainDataSetLabel = context.DataSetLabel
                };
                BusinessResult<bool> authentication = SilentAuthenticationManager.Authenticate(startupManager, authenticationInfo, needInitializeDomain, null);
                result.Merge(authentication);
                if (!authentication.IsSuccess || !authentication.Value)
                {
                    return result;
                }
            }
            CurrentMode = mode;
            result.Value = true;
            return result;
        }
    }
}
