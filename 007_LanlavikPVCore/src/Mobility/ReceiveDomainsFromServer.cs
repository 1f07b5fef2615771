/*
 * Mobile services for domain lookup and sync data. The two domain services list application
 * domains, either from the startup configuration or for a client id. Each domain is turned into a
 * client Domain through InitSmartDomain, which checks its version against the deployment's minimum
 * and maximum. When both a domain id and a dataset label are supplied, only the first domain
 * matching both is returned. The third service returns a compressed package for a sync task after
 * token authentication.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Startup;
using Lanlavik.PV.Common.Mobility.SmartSync;
using System;
using System.Globalization;
using Lanlavik.ServiceModel;
#pragma warning disable 0162 // CS0162: Unreachable code detected

namespace Lanlavik.PV.Core.Mobility
{
    public sealed class ReceiveDomainsFromServerLocal : MobileServiceBase<ReceiveDomainsFromServerLocalParams, Authentication>
    {
        public override Authentication Run(ReceiveDomainsFromServerLocalParams param)
        {
            string dataSetLabel = param.DataSetLabel;
            // An empty label and the literal text "null" both mean no label. This matches
            // InitSmartDomain, which writes "null" for domains without a label.
            if (string.IsNullOrEmpty(dataSetLabel) || dataSetLabel.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                dataSetLabel = null;
            }

            var authentication = new Authentication();
            authentication.Domains = new List<Domain>();
            BusinessResult initBr;
            StartupGeneralConfiguration startupGc = InProcessAuthenticationProvider.GetStartupGeneralConfiguration(
                ConfigurationDeployment.ApplicationInformations, out initBr);

            // Without a configured domain list the caller receives an authentication with an empty
            // Domains list.
            if (startupGc.ApplicationDomainsList == null)
            {
                return authentication;
            }

            bool filterAppDomaine = false;
            int domainId = 0;

            // Filtering needs both values; a domain id without a label returns every domain. A
            // non-numeric DomainId makes Convert.ToInt32 throw.
            if (!string.IsNullOrEmpty(param.DomainId) && !string.IsNullOrEmpty(dataSetLabel))
            {
                filterAppDomaine = true;
                domainId = Convert.ToInt32(param.DomainId, CultureInfo.InvariantCulture);
            }

            Version vMax = new Version(ConfigurationDeployment.ApplicationInformations.VersionBaseMax);
            Version vMin = new Version(ConfigurationDeployment.ApplicationInformations.VersionBaseMin);
            Domain smartDomain = null;

            foreach (DomainContextInformation item in startupGc.ApplicationDomainsList)
            {
                smartDomain = InitSmartDomain(vMax, vMin, item);

                // Label comparison ignores case, and the loop stops at the first match, so
                // duplicate domains yield one entry.
                if (!filterAppDomaine || (smartDomain.Id == domainId && smartDomain.DataSetLabel.Equals(dataSetLabel, StringComparison.OrdinalIgnoreCase)))
                {
                    authentication.Domains.Add(smartDomain);

                    if (filterAppDomaine)
                    {
                        break;
                    }
                }
            }

            return authentication;
        }

        public static Domain InitSmartDomain(Version vMax, Version vMin, DomainContextInformation item)
        {
            Domain smartDomain = new Domain
            {
                Id = item.DomainId,
                Name = item.DomainLocation.Name,
                DataSetLabel = string.IsNullOrEmpty(item.DomainLocation.DataSetLabel) ? "null" : item.DomainLocation.DataSetLabel,
                ClientId = item.ClientId,
            };

            Version versionBase = new Version(item.DomainLocation.VersionBase);
            smartDomain.Version = versionBase.Major.ToString(CultureInfo.InvariantCulture) + "." + versionBase.Minor.ToString(CultureInfo.InvariantCulture) + "." +
                versionBase.Build.ToString(CultureInfo.InvariantCulture);
            smartDomain.IsDomainVersionValid = versionBase <= vMax && versionBase >= vMin;
            smartDomain.NeedUpgrade = false;
            if (!smartDomain.IsDomainVersionValid && versionBase > vMax)
            {
                smartDomain.NeedUpgrade = true;
            }
            return smartDomain;
        }
    }

    public sealed class ReceiveDomainsFromServerFah : MobileServiceBase<ReceiveDomainsFromServerFahParams, Authentication>
    {
        /// <summary>
        /// Same filtering as the local service, but the domains come from the list for
        /// param.ClientId. Auto-connect is always off, and the matches go into a separate list that
        /// replaces Domains at the end.
        /// </summary>
        public override Authentication Run(ReceiveDomainsFromServerFahParams param)
        {
            string dataSetLabel = param.DataSetLabel;
            if (string.IsNullOrEmpty(dataSetLabel) || dataSetLabel.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                dataSetLabel = null;
            }
            var internalDomains = new List<Domain>();
            var authentication = new Authentication();
            authentication.AutoConnect = false;
            authentication.Domains = new List<Domain>();

            BusinessResult initBr;
            IEnumerable<DomainContextInformation> domainInformationCol = InProcessAuthenticationProvider.GetDomainsList(param.ClientId, ConfigurationDeployment.ApplicationInformations, out initBr);

            // A null domain list returns the authentication with an empty Domains list.
            if (domainInformationCol == null)
            {
                return authentication;
            }

            bool filterAppDomaine = false;
            int domainId = 0;

            if (!string.IsNullOrEmpty(param.DomainId) && !string.IsNullOrEmpty(dataSetLabel))
            {
                filterAppDomaine = true;
                domainId = Convert.ToInt32(param.DomainId, CultureInfo.InvariantCulture);
            }

            Version vMax = new Version(ConfigurationDeployment.ApplicationInformations.VersionBaseMax);
            Version vMin = new Version(ConfigurationDeployment.ApplicationInformations.VersionBaseMin);
            Domain smartDomain = null;

            foreach (DomainContextInformation item in domainInformationCol)
            {
                smartDomain = ReceiveDomainsFromServerLocal.InitSmartDomain(vMax, vMin, item);

                if (!filterAppDomaine || (smartDomain.Id == domainId && smartDomain.DataSetLabel.Equals(dataSetLabel, StringComparison.OrdinalIgnoreCase)))
                {
                    internalDomains.Add(smartDomain);

                    if (filterAppDomaine)
                    {
                        break;
                    }
                }
            }
            authentication.Domains = internalDomains;
            return authentication;
        }
    }

    public sealed class ReceiveCompressedFolderDataFromServer : MobileServiceBase<ReceiveFolderDataFromServerParams, byte[]>
    {
        /// <summary>
        /// Needs a valid token first. The compressed JSON for the task instance, package number and
        /// concept goes through CheckBr with ProdFactNotCreated before its bytes are returned.
        /// </summary>
        public override byte[] Run(ReceiveFolderDataFromServerParams param)
        {
            this.AfterTokenAuthentication();

            var file = SyncDeviceHistoryStreamingService.GetCompressJsonOutFromTaskPVInstanceId(param.TaskPVInstanceId, param.PackageNumber, param.ConceptName);
            return file.CheckBr(SmartphoneErrorCode.ProdFactNotCreated);
        }
    }
}
