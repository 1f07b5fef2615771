/*
 * Recomputes economic profitability and supply cost prices for a set of farms in one harvest year.
 * ComputeEconomicValues marks the stored results of each (farm, harvest year) pair as invalid and
 * then fetches the supports of those farms. It loads domain-level settings into EconomicParams and
 * passes them to VelreTo.ComputeEconomicValues, merging the returned result. ComputeSuppliesPrices
 * looks up the supplies each farm used, then invalidates and recomputes their prices farm by farm
 * through one shared VelreTo instance. Both methods return early once the BusinessResult reports a
 * failure.
 */
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>
    /// Entry service. It marks stored results for the requested farms as stale, then recomputes
    /// them through VelreTo.
    /// </summary>
    public class EconomicSAVService : ServiceBase, IEconomicSAVService
    {

        /// <summary>
        /// Calcul la rentabilité des exploitations pour une campagne.
        /// </summary>
        public Lanlavik.Data.BusinessResult ComputeEconomicValues(List<Guid> farmIds, Guid harvestYearId)
        {
            var businessResult = new Lanlavik.Data.BusinessResult();

            // Builds one row per id in the table-valued parameter, each paired with the single
            // harvest year. For example, three farm ids give three (FarmId, HarvestYearId) rows,
            // which InvalidateEconomicFarms uses to select the results to mark stale.
            var dataSelect =
                "SELECT Id AS FarmId, @HarvestYearId AS HarvestYearId " +
                "FROM @FarmIds";

            var parameters = new List<Microsoft.Data.SqlClient.SqlParameter>();
            parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

            // Invalidation runs before the computation, so that VelreTo, when it uses stored
            // values, finds these pairs among the invalid ones and recomputes them instead of
            // loading old results.
            EconomicDalService.InvalidateEconomicFarms(dataSelect, true, parameters, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            var supportIds = EconomicDalService.GetSupportIds(farmIds, harvestYearId, null, businessResult);

            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // With no supports there is nothing to compute; the invalidation already done stays in
            // place and the result returned so far is successful.
            if (supportIds.Count == 0)
            {
                return businessResult;
            }

            // load params 
            var param = GetEconomicParams(businessResult);

            //***********************
            // Calcul la rentabilité
            //***********************

            businessResult.Merge(VelreTo.ComputeEconomicValues(param, supportIds));

            return businessResult;
        }

        /// <summary>
        /// Loads the economic user settings at domain level and wraps them in EconomicParams.
        /// Errors from loading are merged into br, but the settings object is still wrapped and
        /// returned.
        /// </summary>
        private static EconomicParams GetEconomicParams(Lanlavik.Data.BusinessResult br)
        {
            var userSettingsDal = new EconomicUserSettingsDalService();
            var userSettings = (EconomicUserSettings)userSettingsDal.LoadSettings(PVContextLevel.Domain, out Lanlavik.Data.BusinessResult businessResult);
            br.Merge(businessResult);

            var param = new EconomicParams(userSettings);
            return param;
        }

        public Lanlavik.Data.BusinessResult ComputeSuppliesPrices(List<Guid> farmIds, Guid harvestYearId)
        {
            var businessResult = new Lanlavik.Data.BusinessResult();

            var suppliesIdByFarmId = EconomicDalService.GetHarvestYearSupplyIdsUsed(harvestYearId, farmIds,
                null, businessResult);

            // Returns early on failure, or when no farm used any supply in this harvest year.
            if (!businessResult.IsSuccess || suppliesIdByFarmId.IsNullOrEmpty()) { return businessResult; }

            // One engine is reused for every farm; its PriceLoader is created once and
            // reinitialised on each ComputeSupplyPrices call.
            var computeEngine = new VelreTo();

            foreach (var farmId in farmIds)
            {
                // verify is farmIds is contains in dictionary suppliesIdByFarmId is not null
                if (suppliesIdByFarmId.ContainsKey(farmId))
                {
                    // Stored prices are invalidated before they are recomputed. The loop stops
                    // after the first farm that leaves the result failed, so later farms are not
                    // processed.
                    EconomicDalService.InvalidateSuppliesPrice(suppliesIdByFarmId[farmId], farmId, null, businessResult);
                    computeEngine.ComputeSupplyPrices(suppliesIdByFarmId[farmId], farmId, harvestYearId, null, businessResult);
                    if (!businessResult.IsSuccess) { break; }
                }
            }

            return businessResult;
        }
    }
}
