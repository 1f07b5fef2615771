/*
 * Runs the application's starting process without user interaction, feeding it authentication and
 * initialization data from code. Authenticate wires a startup manager (the caller's or a newly
 * built one) so its by-code providers draw from the silent providers, and hooks a one-shot handler
 * that injects the caller's credentials. It optionally checks that the requested domain exists
 * with a compatible database version. It then installs that manager, silent mode and no wait
 * service on the global application state while LaunchStartingProcess runs, and restores all three
 * in the finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Startup;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Initialization;

namespace Lanlavik.PV.Common.Authentication
{
    /// <summary>
    /// Gère l'authentification silencieuse
    /// </summary>
    public class SilentAuthenticationManager
    {
        /// <summary>
        /// Authentifie l'utilisateur
        /// </summary>
        /// <param name="startupManager">startupManager pour l'authentification</param>
        /// <param name="authenticationInfo">Code d'authentification</param>
        /// <param name="needInitializeDomain">True si on souhaite selectioner la premiere base trouvé dans le cadre de l'authentification</param>
        /// <param name="initializationInfo">Silent initialization information</param>        
        /// <returns></returns>
        public static BusinessResult<bool> Authenticate(StartupManager startupManager, ByCodeAuthenticationInfo authenticationInfo, bool needInitializeDomain, SilentInitializationInfos initializationInfo)
        {
            ParameterHelper.CheckNullParameter(authenticationInfo, "authenticationInfo");
            // Declared as null before it is assigned, so the lambda below can refer to itself when
            // it unsubscribes.
            SilentAuthenticationInputProvider.BeforeAuthenticateEventHandler beforeAuthenticate = null;
            BusinessResult<bool> result = new BusinessResult<bool>();

            //Create a new startupManager to not affect Geofolia Startup Manager
            StartupManager localStartupManager = null;
            // Without a caller-supplied manager, a fresh Application-mode one is built, so the
            // provider wiring below does not alter the application's current startup manager.
            if (startupManager == null)
            {
                localStartupManager = Application.Current.BuildStartupManager(StartupMode.Application);
            }
            else
            {
                localStartupManager = startupManager;
            }

            //Force Authentication by code
            localStartupManager.InstanceFor<ByCodeAuthenticationInputProvider>(ByCodeAuthenticationInputProvider.Description).ExternalAuthenticationInfoProvider = localStartupManager.InstanceFor<SilentAuthenticationInputProvider>(SilentAuthenticationInputProvider.Description);
            // Together with the line above, this points the generic by-code authentication and
            // initialization providers at the silent providers, which receive the caller's data
            // below.
            localStartupManager.InstanceFor<ByCodeInitializationInputProvider>(ByCodeInitializationInputProvider.Description).ExternalInitializationInfoProvider = localStartupManager.InstanceFor<SilentInitializationInputProvider>(SilentInitializationInputProvider.Description);

            // One-shot handler: the first GetAuthenticationInfo call gets the caller's
            // authenticationInfo, then the handler detaches from the provider fetched the same
            // way, so later calls fall back to the provider's default info.
            beforeAuthenticate = (sender, e) =>
                {
                    e.ByCodeAuthenticationInfo = authenticationInfo;
                    localStartupManager.InstanceFor<SilentAuthenticationInputProvider>(SilentAuthenticationInputProvider.Description).BeforeAuthenticate -= beforeAuthenticate;
                };
            localStartupManager.InstanceFor<SilentAuthenticationInputProvider>(SilentAuthenticationInputProvider.Description).BeforeAuthenticate += beforeAuthenticate;

            //Set Initialization Infos
            localStartupManager.InstanceFor<SilentInitializationInputProvider>(SilentInitializationInputProvider.Description).SilentInitializationInfos = initializationInfo;

            // When needInitializeDomain is true, the starting process chooses the domain
            // (ForcingMode.DomainChoice below) and this check is skipped. Otherwise the requested
            // domain must exist and have a compatible database version.
            if (!needInitializeDomain)
            {
                //Domain validation
                BusinessResult brResult = new BusinessResult();
                localStartupManager.DomainsProvider.InvalidateDomainsCache();
                IEnumerable<DomainContextInformation> domainList = localStartupManager.DomainsProvider.GetApplicationDomainsList(authenticationInfo.AuthenticationInfo.ClientId, Application.Current.ApplicationInfo, out brResult);
                result.Merge(brResult);
                // Early returns here happen before any global state is changed, so there is
                // nothing to restore.
                if (result.HasViolations())
                {
                    result.Value = false;
                    return result;
                }

                // A domain matches only if both DomainId and DataSetLabel equal the requested
                // ones. FirstOrDefault yields null when none does, which leads to the
                // DomainsNotFound violation.
                DomainContextInformation selectedDomain = domainList.FirstOrDefault(item => (item.DomainId == authenticationInfo.AuthenticationInfo.DomainId) && (item.DataSetLabel == authenticationInfo.DomainDataSetLabel));
                if (selectedDomain != null)
                {
                    // Vérification de la cohérence des versions
                    DatabaseStatus domainStatus = DomainSqlHelper.GetDomainStatus(Application.Current.ApplicationInfo, new Version(selectedDomain.DomainLocation.VersionBase));
                    // Only these two statuses block the start. RegenerationOverVersion maps to the
                    // "over" message and NotCompliantVersion to the "under" one; both pass the
                    // application version and the database VersionBase as message arguments.
                    if (domainStatus == DatabaseStatus.NotCompliantVersion || domainStatus == DatabaseStatus.RegenerationOverVersion)
                    {
                        string messageCode = null;
                        if (domainStatus == DatabaseStatus.RegenerationOverVersion)
                        {
                            messageCode = "Startup.Authentication.OverDatabaseVersion";
                        }
                        else
                        {
                            messageCode = "Startup.Authentication.UnderDatabaseVersion";
                        }

                        result.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.UnsupportedDomainDatabase, BusinessViolationLevel.Error, ResourceTypes.Application, messageCode, Application.Current.ApplicationInfo.Version, selectedDomain.DomainLocation.VersionBase);
                        result.Value = false;
                        return result;
                    }
                }
                else
                {
                    result.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.DomainsNotFound, BusinessViolationLevel.Error, ResourceTypes.Application, "Startup.Errors.DomainIdNotFound");
                    result.Value = false;
                    return result;
                }
            }

            // Captures the current wait service, startup manager and silent flag so the finally
            // block can put them back, whatever the starting process does.
            var waitService = Wait.DefaultWaitService;
            var localStartupManagerPrevious = Application.Current.StartupManager;
            var isSilentModePrevious = PVContextManager.IsSilentMode;
            try
            {
                //on désactive le service wait par default (risque de blocage).
                Wait.DefaultWaitService = null;

                Application.Current.StartupManager = localStartupManager;
                PVContextManager.IsSilentMode = true;
                // Domain choice is forced only when the caller asked for domain initialization; a
                // domain already validated above runs with None.
                ForcingMode mode = ForcingMode.None;
                if (needInitializeDomain)
                {
                    mode = ForcingMode.DomainChoice;
                }

                BusinessResult<AfterDomainIsSelectedResult> startProcessResult = Application.Current.LaunchStartingProcess(mode, false);
                result.Merge(startProcessResult);
                // On a requested restart, the wait service is put back before Close, because it
                // was set to null for the silent run.
                if (result.IsSuccess && startProcessResult.Value == AfterDomainIsSelectedResult.RestartRequested)
                {
                    Wait.DefaultWaitService = waitService;
                    Application.Current.Close();
                }
            }
            finally
            {
                // Runs even when LaunchStartingProcess throws. Value is taken from
                // PVContextManager.CanCompleteStartingProcess, independently of the violations
                // merged above.
                result.Value = PVContextManager.CanCompleteStartingProcess;
                Application.Current.StartupManager = localStartupManagerPrevious;
                Wait.DefaultWaitService = waitService;
                PVContextManager.IsSilentMode = isSilentModePrevious;
            }
            return result;
        }
    }
}
