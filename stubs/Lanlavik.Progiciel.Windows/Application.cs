// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Application: the WPF application of the client
// (its version and radical) and its start: sign-in by code, choice of the domain, licence check. Current is the running one.
using System;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Startup;

namespace Lanlavik.Progiciel.Windows
{
    public class Application : Lanlavik.Windows.ApplicationBase
    {
        public static new Application Current => System.Windows.Application.Current as Application;

        /// <summary>The main window's content: the ribbon and the screen opened.</summary>
        public Controls.ApplicationControl ApplicationControl { get; set; } = new Controls.ApplicationControl();

        /// <summary>The title of the main window.</summary>
        public string MainWindowTitle
        {
            get { return MainWindow?.Title; }
            set
            {
                if (MainWindow != null)
                    MainWindow.Title = value;
            }
        }

        /// <summary>The folder the application runs from.</summary>
        public string ApplicationPath { get; set; } = AppContext.BaseDirectory;

        public RadicalApplication RadicalApplication { get; set; }

        /// <summary>The application starting, as the domains and licence checks see it.</summary>
        public ApplicationDescription ApplicationInfo { get; set; } = new ApplicationDescription();

        /// <summary>What the current start uses.</summary>
        public StartupManager StartupManager { get; set; }

        public StartupManager BuildStartupManager(StartupMode mode)
        {
            return new StartupManager(mode);
        }

        /// <summary>
        /// Starts: signs in with the information of the start's by-code provider (through the token issuer), opens the domain
        /// it names (which must be one of the client's, unless the domain choice is forced), checks the licence, and hands
        /// on to the application (OnStartingProcessCompleted).
        /// </summary>
        public BusinessResult<AfterDomainIsSelectedResult> LaunchStartingProcess(ForcingMode mode, bool showWindows)
        {
            var result = new BusinessResult<AfterDomainIsSelectedResult>(AfterDomainIsSelectedResult.Continue);
            StartupManager startup = StartupManager ?? BuildStartupManager(StartupMode.Application);

            ByCodeAuthenticationInfo info = startup.InstanceFor(ByCodeAuthenticationInputProvider.Description).GetAuthenticationInfo();
            if (info?.AuthenticationInfo == null)
            {
                result.AddError(Data.FrameworkBusinessErrorKinds.DomainRef.InvalidLogOn, "Startup.Authentication.NoAuthenticationInfo");
                return result;
            }

            var domains = startup.DomainsProvider.GetApplicationDomainsList(info.AuthenticationInfo.ClientId, ApplicationInfo, out BusinessResult domainsResult);
            result.Merge(domainsResult);
            if (mode != ForcingMode.DomainChoice && !domains.Any(d => d.DomainId == info.AuthenticationInfo.DomainId && d.DataSetLabel == info.DomainDataSetLabel))
            {
                result.AddError(Data.FrameworkBusinessErrorKinds.DomainRef.DomainIdNotFound, "Startup.Errors.DomainIdNotFound");
            }
            if (!result.IsSuccess)
                return result;

            ClientContext.Current.ClientId = info.AuthenticationInfo.ClientId;
            new Owner().InstanceFor(IProvidersHelper.IAuthenticationDescription).Authenticate(info.AuthenticationInfo);

            InstalledLicence licence = startup.LicenceProvider.CheckLicence(info.AuthenticationInfo.ClientId, info.AuthenticationInfo.DomainId, ApplicationInfo.Name,
                                                                            startup.LicenceInputProvider, null, ClientContext.Current.AuthenticatedUser, out BusinessResult licenceResult);
            result.Merge(licenceResult);
            ClientContext.Current.InstalledLicence = licence;
            if (result.IsSuccess)
                OnStartingProcessCompleted(result);
            return result;
        }

        /// <summary>What the application does once the user is signed in, the domain open and the licence checked (the
        /// result takes its violations; one that is an error stops the start).</summary>
        protected virtual void OnStartingProcessCompleted(BusinessResult<AfterDomainIsSelectedResult> result)
        {
        }

        private sealed class Owner : DescriptableObjectContextOwnerBase
        {
        }

        /// <summary>Closes the application.</summary>
        public void Close()
        {
            Shutdown();
        }
    }
}
