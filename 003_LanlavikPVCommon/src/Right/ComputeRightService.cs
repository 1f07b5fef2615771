/*
 * Exposes right and licence queries by delegating to ComputeRightDalService, passing null as its
 * extra argument each time. LoadAllFunctions first sets shared ServiceContextPV values from the
 * filter, checks licence compatibility and writes a new right cache id before loading functions.
 */
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Common.Right
{
    public class ComputeRightService : ServiceBase, IComputeRightService
    {
        public List<FunctionPV> LoadAllFunctions(RightFilter rightFilter, out BusinessResult businessResult)
        {
            // Stays null when the licence check reports violations or the cache id update fails,
            // so callers must inspect businessResult.
            List<FunctionPV> functionPVs = null;
            businessResult = new BusinessResult();
            // Set before the licence check so later calls see the filter's mode and environment;
            // these values stay set after returning.
            ServiceContextPV.CurrentOrganismMobilityMode = rightFilter.OrganismMobilityMode;
            ServiceContextPV.RuntimeEnvironment = rightFilter.RuntimeEnvironment;
            AuthenticationRuleService authentificationRuleService = new AuthenticationRuleService();
            // The out argument replaces the BusinessResult created above.
            authentificationRuleService.CheckLicencesCompatibility(out businessResult);
            // A fresh Guid is written on every call that passes the licence check, before
            // functions are loaded.
            if (!businessResult.HasViolations() &&
                ComputeRightDalService.UpdateRightCacheId(Guid.NewGuid(), null).IsSuccess)
            {
                functionPVs = ComputeRightDalService.LoadAllFunctions(rightFilter, null, businessResult);
            }
            return functionPVs;
        }

        public AuthorizedCommercialModulesFunction LoadAuthorizedModuleFunction(bool mainLicence, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return new ComputeRightDalService().LoadAuthorizedModuleFunction(mainLicence, null, businessResult);
            
        }

        public bool VerifyAuthorizedModule(CommercialModuleKinds commercialModule, bool mainLicence, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return ComputeRightDalService.VerifyAuthorizedModule(commercialModule, mainLicence, businessResult, null);
        }

        public static Dictionary<LicenceVolume, double> GetLicenceVolumes(HashSet<LicenceVolume> licenceVolumes)
        {
            return ComputeRightDalService.GetLicenceVolumes(licenceVolumes, null);
        }
    }
}
