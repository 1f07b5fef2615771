using Lanlavik.Configuration;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Data;
using System.Transactions;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Security;
using Lanlavik.Progiciel.Startup;
using Lanlavik.ComponentModel;
using Lanlavik.Progiciel.Authentication;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Provides PV properties used in current context.
    /// </summary>
    public class PVContextManager
    {
        #region .: Calculated properties :.

        public static bool CanCompleteStartingProcess { get; set; }

        /// <summary>
        /// True only when the exact token "/PV.Action.Type=RefUpdate" is among the process
        /// arguments; matching is case-sensitive and whole-argument, and the arguments are read
        /// again on every access.
        /// </summary>
        public static bool IsRefUpdateMode => Environment.GetCommandLineArgs().Contains("/PV.Action.Type=RefUpdate");

        public static bool IsSilentMode { get; set; }

        /// <summary>
        /// Starts true, so code that never sets it treats the application as running with a visible
        /// interface.
        /// </summary>
        public static bool IsVisualMode { get; set; } = true;

        public static bool DeactivateStartingScreen { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating wether PV is installed or not (PV > Grain > Etape 4).
        /// </summary>
        /// <value>
        /// <c>true</c> if application installeed; otherwise, <c>false</c>.
        /// </value>
        public static bool IsApplicationInstalled { get; set; }

        public static bool IsVideosLoaded { get; set; }

        /// <summary>
        /// Starts at the global level until something selects another setting mode.
        /// </summary>
        public static PVContextLevel CurrentSettingMode { get; set; } = PVContextLevel.Global;

        /// <summary>
        /// Defaults filter settings.
        /// </summary>
        public static DefaultFilterSettings DefaultFilterSettings { get; set; }

        /// <summary>
        /// Admin default filter settings
        /// </summary>
        public static DefaultFilterSettings AdminDefaultFilterSettings { get; set; }

        /// <summary>
        /// Gets Radical of the application
        /// </summary>
        public static string RadicalApplication
        {
            get
            {
                return "PV";
            }
        }

        #endregion

        #region .: Public Properties :.

        /// <summary>
        /// The Authenticated User
        /// </summary>
        public static Lanlavik.Progiciel.Data.Domain.User AuthenticatedUser { get; set; }

        /// <summary>
        /// A string label that represents current database
        /// </summary>
        public static string CurrentDataSetLabel { get; set; }

        /// <summary>
        /// Gets or sets current Client Id
        /// </summary>
        public static string CurrentClientId { get; set; }
        /// <summary>
        /// Provides the user kind (Administrator or Regular).
        /// </summary>
	    public static bool IsCurrentUserAdmin
        {
            get
            {
                // Assumes the "UserInfos" function is registered; if it is not,
                // GetUserInfoFunction returns null and this throws NullReferenceException, unlike
                // GetUserKind, which checks for null.
                return GetUserInfoFunction().IsUserAdmin;
            }
            set
            {
                GetUserInfoFunction().IsUserAdmin = value;
            }
        }

        /// <summary>
        /// Gets or sets videos URL.
        /// </summary>
        public static string VideosPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the software is connected to DB Lanlavik Maintainer (LanlavikMtn) from third party contact or not
        /// </summary>
        public static bool IsLanlavikMaintainerThird { get; set; }

        /// <summary>
        /// Gets or sets the Authentication mode
        /// </summary>
        public static AuthenticationModes AuthenticationMode { get; set; }

        #endregion

        #region .: Static Variables :.

        /// <summary>Used to sort network interfaces by priority</summary>
        private class CompareNetworkInterfaces : IComparer<NetworkInterface>
        {
            public int Compare(NetworkInterface x, NetworkInterface y)
            {
                //Will sort in ascending order
                return GetOrder(x.NetworkInterfaceType) - GetOrder(y.NetworkInterfaceType);
            }

            /// <summary>Gets order of the network interface type</summary>
            private static int GetOrder(NetworkInterfaceType type)
            {
                // Permits choosing wifi as adapter
                return type == NetworkInterfaceType.Wireless80211 ? -1 : (int)type;
            }
        }

        /// <summary>
        /// Gets active local IP address. optionally prefering wireless connection.
        /// </summary>
        /// <param name="preferWireless">
        /// if set to <c>true</c>, wireless interfaces are tried first. Returns an empty string if no connection is available.
        /// </param>
        public static string GetLocalIpAddress(bool preferWireless)
        {
            // Only interfaces that are Up are considered. Without preferWireless they stay in the
            // order the system reports them.
            List<NetworkInterface> interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(ni =>
            {
                return ni.OperationalStatus == OperationalStatus.Up;
            }).ToList();

            if (preferWireless)
                interfaces.Sort(new CompareNetworkInterfaces());

            if (interfaces.Count == 0)
            {
                return string.Empty;
            }
            // Only the first interface is checked. If it has no IPv4 address, the result is empty
            // even when a later interface has one.
            foreach (UnicastIPAddressInformation ip in interfaces[0].GetIPProperties().UnicastAddresses)
            {
                // Restricted to IPv4, so an interface with only IPv6 addresses gives an empty
                // string.
                if (ip.Address != null && ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.Address.ToString();
                }
            }
            return string.Empty;
        }
        #endregion

        #region .: Repertory management :.

        /// <summary>The current client configuration (IS/Net)</summary>
		public static string CurrentClientConfiguration
        {
            get { return ServiceProvider.Instance.CurrentClientConfiguration; }
        }

        /// <summary>
        /// The current type of configuration
        /// </summary>
        public static ConfigurationType CurrentConfigurationType
        {
            get { return ServiceProvider.Instance.CurrentConfigurationType; }
        }

        /// <summary>
        /// Gets the service default machine address.
        /// </summary>
        /// <value>The service default machine address.</value>
        public static string ServiceDefaultMachineAddress
        {
            get
            {
                // Looked up under the current configuration type only; when nothing matches, the
                // property returns null rather than throwing.
                var installedConfig = GetInstalledClientConfiguration(DefaultClientConfigName, CurrentConfigurationType);

                return installedConfig == null ? null : installedConfig.DefaultMachineAddress;
            }
        }

        ///<summary>
        ///The client configuration default mnemonic
        ///</summary>
        public static string DefaultClientConfigName
        {
            get { return SetupParameters.Default.Client.ClientConfigurationDefault; }
        }

        ///<summary>
        ///	The configuration type default mnemonic
        ///</summary>
        public static ConfigurationType DefaultConfigurationType
        {
            get
            {
                // Parsed once (case-insensitive) and cached for the process lifetime. A setting
                // value that is not a valid name throws ArgumentException on first access.
                if (!_defaultConfigurationType.HasValue)
                {
                    _defaultConfigurationType =
                        (ConfigurationType) Enum.Parse(typeof (ConfigurationType),
                                                       SetupParameters.Default.Client.ConfigurationTypeDefault, true);
                }
                return _defaultConfigurationType.Value;
            }
        }

        private static Nullable<ConfigurationType> _defaultConfigurationType;

        // static variable for installed client configuration
        private static InstalledClientConfigurationsCollection _installedClientConfigs;

        /// <summary>Gets the collection of InstalledClientConfigurations</summary>
        /// <value>The installed client configuration</value>
        public static InstalledClientConfigurationsCollection InstalledClientConfigs
        {
            get
            {
                // Loaded on first access and never refreshed, so configurations installed later
                // are not seen until restart.
                if (_installedClientConfigs == null)
                {
                    _installedClientConfigs =
                        ConfigDeployment.GetInstalledClientConfigurations(SetupParameters.Default.Client.RadicalApplication);
                }
                return _installedClientConfigs;
            }
        }

        /// <summary>
        /// Gets the installed client configuration.
        /// </summary>
        /// <param name="configurationName">Name of the client configuration.</param>
        /// <param name="configurationTypes">The client configuration type.</param>
        public static InstalledClientConfiguration GetInstalledClientConfiguration(string configurationName,
                                                                                    params ConfigurationType[] configurationTypes)
        {
            var configs = InstalledClientConfigs;
            InstalledClientConfiguration installedClientConfiguration = null;
            for (int i = 0; i < configurationTypes.Length; i++)
            {
                installedClientConfiguration = configs.FirstOrDefault(item => item.ConfigurationType == configurationTypes[i]
                                                                              && string.Equals(item.ConfigurationName, configurationName, StringComparison.OrdinalIgnoreCase));
                if (installedClientConfiguration != null)
                    break;
            }

            return installedClientConfiguration;
        }

        #endregion

        #region Commercial Modules

        /// <summary>
        /// Gets/Sets the modules acquired by the client
        /// </summary>
        public static CommercialModuleKinds CommercialModules { get; set; }

        #endregion

        #region .: Right :.

        /// <summary>
        /// Provides country infos function.
        /// </summary>
        /// <returns></returns>
        public static CountryInfoFunction GetCountryInfoFunction()
        {
            CountryInfoFunction countrySolution = FunctionManager.Instance.GetFunction("CountrySolution") as CountryInfoFunction;
            // Unlike GetUserInfoFunction, a missing or mistyped function fails here at once
            // instead of returning null.
            if (countrySolution == null) throw new Exception("CountryInfoFunction can not be null!");
            return countrySolution;
        }

        /// <summary>
        /// Provides user infos function.
        /// </summary>
        public static UserInfoFunction GetUserInfoFunction()
        {
            return FunctionManager.Instance.GetFunction("UserInfos") as UserInfoFunction;
        }

        /// <summary>
        /// Returns the kind of the third user connected.
        /// </summary>
        public static ThirdUserKind GetThirdUserKind()
        {
            UserInfoFunction userInfo = GetUserInfoFunction();
            // Throws NullReferenceException when no user-info function is registered; only
            // GetUserKind handles that case.
            return userInfo.ThirdUserKind;
        }

        /// <summary>
        /// Returns the kind of the user connected. If no user connected (not authentified), return none.
        /// </summary>
        public static UserKind GetUserKind()
        {
            UserInfoFunction userInfo = GetUserInfoFunction();
            if (userInfo == null) return UserKind.None;
            else return userInfo.UserKind;
        }

        /// <summary>
        /// The current third user identifier.
        /// </summary>
        /// <returns>The current third user identifier</returns>
        public static Guid GetCurrentThirdUserId()
        {
            UserInfoFunction userInfo = GetUserInfoFunction();
            // Throws NullReferenceException when no user-info function is registered; only
            // GetUserKind handles that case.
            return userInfo.ThirdId;
        }
        #endregion

        #region .: Related function :.

        /// <summary>
        /// -1 means "not loaded yet", so a service that returned -1 would be queried again on every
        /// call.
        /// </summary>
        private static int _lanlavikDomainId = -1;

        /// <summary>
        /// Gets Lanlavik domain Id
        /// </summary>
        /// <returns>Lanlavik domain Id</returns>
        public static int GetLanlavikDomain(ILoadCommonService loadCommonServiceInstance = null)
        {
            // The argument always replaces the stored service, even when it is null. A null
            // argument falls back to the shared instance on next read.
            LoadCommonService = loadCommonServiceInstance;
            if (_lanlavikDomainId == -1)
            {
                BusinessResult br;
                // The business result is discarded, so a failed load caches whatever id the
                // service returned.
                _lanlavikDomainId = LoadCommonService.LoadLanlavikDomainId(out br);
            }
            return _lanlavikDomainId;
        }

        private static ILoadCommonService _loadCommonService;
        private static ILoadCommonService LoadCommonService
        {
            get
            {
                if (_loadCommonService == null)
                    _loadCommonService = ServiceProviderHelper<ILoadCommonService>.Instance;
                return _loadCommonService;
            }
            set
            {
                _loadCommonService = value;
            }
        }

        /// <summary>
        /// Forces the next GetLanlavikDomain call to query the service again.
        /// </summary>
        public static void ResetLanlavikDomainId()
        {
            _lanlavikDomainId = -1;
        }

        #endregion

        #region .: Activities :.

        public static void SetResourcesAlias(ActivityCollection activities)
        {
            ParameterHelper.CheckNullParameter(activities, "activities");
            string alias = string.Empty;

            // An alias is set only when exactly one activity is selected. With zero or several
            // activities, or an unknown code, the alias is cleared to an empty string.
            if (activities.Count != 1)
            {
                alias = string.Empty;
            }
            else
            {
                switch (EnumHelperPV.EnumValueOf<ActivityKinds>(activities[0].Code))
                {
                    case ActivityKinds.Arbo:
                        alias = "Arbo";
                        break;
                    case ActivityKinds.Viti:
                        alias = "Viti";
                        break;
                    case ActivityKinds.Market:
                        alias = "Market";
                        break;
                    case ActivityKinds.Breed:
                        alias = "Breed";
                        break;
                    case ActivityKinds.LargeCrops:
                        alias = "LargeCrops";
                        break;
                    default:
                        alias = string.Empty;
                        break;
                }
            }

            ApplicationResources.Instance.SetResourcesAlias("Activity", alias);
        }

        #endregion

        #region Authentication context

        public static string ReadAccessToken(IClientTokensContext tokensContext, IAuthenticationInfoProvider tenantProvider, ClientContext clientContextCurrent)
        {
            // The tenant scheme is resolved for the "PV" application in the given client context,
            // and the token is read for that tenant.
            var tenant = tenantProvider.GetTenantScheme("PV", clientContextCurrent);
            return tokensContext.ReadAccessToken(tenant);
        }

        public static string ReadAccessToken(IObjectProvider provider)
        {
            return ReadAccessToken(provider.InstanceFor(IProvidersHelper.IClientTokensContextDescription),
                new AuthenticationInfoProvider(), ClientContext.Current);
        }

        public static string ReadAccessToken()
        {
            return ReadAccessToken(new ObjectProvider());
        }

        /// <summary>
        /// An empty subclass that exists only so the base class can act as a concrete object
        /// provider.
        /// </summary>
        private class ObjectProvider:DescriptableObjectContextOwnerBase
        {
            
        }
        #endregion
    }
}
