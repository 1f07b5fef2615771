/*
 * Serves Prophyl operations: checking plots, finding plot ids for a farm and harvest year, loading
 * treatment data, and reading API connection settings. Check and Load hand their work to
 * ProphylDalService, and Load first reads the caller's function rights to decide whether
 * applications are included. GetPlotIds and GetApiInfos build their results locally, and
 * GetApiInfos turns any exception into an error on the returned result.
 */
#region Imports directives

using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.KeyVault;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Plot;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

#endregion Imports directives

namespace Lanlavik.PV.Core.Prophyl
{
    /// <summary>
    /// Services for Prophyl elements.
    /// </summary>
    public class ProphylService : ServiceBase, IProphylService
    {
        /// <inheritdoc />
        public BusinessResult<List<ProphylResult>> Check(HashSet<Guid> plotIds)
        {
            // Passes null as the second argument and returns the data-access result as is.
            return ProphylDalService.Check(plotIds, null);
        }

        /// <inheritdoc />
        public BusinessResult<List<Guid>> GetPlotIds(Guid farmId, Guid harvestYearId)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            BusinessResult loadingPlotIdsBusinessResult = new BusinessResult();

            // Each filter list holds a single id, namely the farm and harvest year passed in.
            LoadPlotIdsParams parameters = new LoadPlotIdsParams()
            {
                FarmIds = new List<Guid> { farmId },
                HarvestYearIds = new List<Guid> { harvestYearId },
                RequestWithAnd = true
            };

            // Load errors arrive in the separate result passed by name, which is merged into the
            // returned result afterwards.
            result.Value = new PlotDalService().LoadPlotIds(parameters, businessResult: loadingPlotIdsBusinessResult);

            result.Merge(loadingPlotIdsBusinessResult);
            return result;
        }

        /// <inheritdoc />
        public BusinessResult<List<ProphylOutputTreatmentData>> Load(List<Guid> plotIds, bool inputComplete = false)
        {
            BusinessResult<List<ProphylOutputTreatmentData>> result = new BusinessResult<List<ProphylOutputTreatmentData>>();
            BusinessResult businessResult = new BusinessResult();

            FunctionManager functionManager = ComputeRightDalService.GetFunctions(businessResult: businessResult);
            result.Merge(businessResult);
            // Stops on a rights-loading failure and returns the merged errors with no Value.
            if (!result.IsSuccess)
            {
                return result;
            }

            // Applications are included unless the rights for function "138" are of type none.
            bool includeApplications = !FunctionManagerServerHelper.IsRightTypeNone(functionManager, "138");

            // Replaces the result outright, so the rights-loading result merged above is not
            // carried into the returned one.
            result = ProphylDalService.Load(plotIds, includeApplications, null);

            // Stamps the caller's inputComplete flag, false by default, on every returned item.
            foreach (var data in result.Value)
            {
                data.InputComplete = inputComplete;
            }

            return result;
        }

        /// <inheritdoc />
        public BusinessResult<ProphylApiInfos> GetApiInfos()
        {
            BusinessResult<ProphylApiInfos> result = new BusinessResult<ProphylApiInfos>();
            try
            {
                // Each setting is read by key from the key vault provider, and an exception from
                // one read skips the remaining reads and leaves Value unset.
                var baseUrl = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PROPHYL_API_URL);
                var getTokenEndpoint = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PROPHYL_API_ENDPOINT_GETTOKEN);
                var sendDataEndpoint = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PROPHYL_API_ENDPOINT_SENDDATA);
                var login = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PROPHYL_API_LOGIN);
                var password = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.PROPHYL_API_PASSWORD);

                result.Value = new ProphylApiInfos()
                {
                    BaseUrl = baseUrl,
                    EndpointGetToken = getTokenEndpoint,
                    EndpointSendData = sendDataEndpoint,
                    Login = login,
                    Password = password,
                };
            }
            catch (Exception ex)
            {
                // The exception message is attached to a loading error under a localization key
                // instead of being rethrown.
                result.AddError(BusinessErrorKindsPV.EntityRef.LoadingError, "Core.Parcels.Plot.InputPlotForm.ExportProphylGetApiInfosError", ex.Message);
            }

            return result;
        }
    }
}
