/*
 * Provides effluent stock synthesis operations that return their outcome as a BusinessResult.
 * Delete, load and save calls check their argument for null, create a fresh BusinessResult for the
 * out parameter and pass both to the static EffluentStockSynthesisDalService, which records the
 * outcome there. Only the nitrogen total uses the instance's injected IEffluentStockDalService.
 */
namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Fertilizing.EffluentStock;
    using Lanlavik.ServiceModel;

    public class InputEffluentStockSynthesisService : ServiceBase, IInputEffluentStockSynthesisService
    {
        /// <summary>
        /// Set once by a constructor and used only by
        /// CalculateTotalStandardizedOrganicFertilizerQuantityN.
        /// </summary>
        private readonly IEffluentStockDalService _effluentStockDalService;

        /// <summary>
        /// Chains to the injecting constructor with a new EffluentStockDalService, so parameterless
        /// construction still has a data source for the nitrogen total.
        /// </summary>
        public InputEffluentStockSynthesisService() : this(new EffluentStockDalService())
        {
        }

        public InputEffluentStockSynthesisService(IEffluentStockDalService effluentStockDalService)
        {
            _effluentStockDalService = effluentStockDalService;
        }

        public void Delete(List<Guid> effluentStockSynthesisIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(effluentStockSynthesisIds, nameof(effluentStockSynthesisIds));
            businessResult = new BusinessResult();
            EffluentStockSynthesisDalService.Delete(effluentStockSynthesisIds, businessResult);
        }

        public void DeleteFromFarmIds(List<Guid> farmIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmIds, nameof(farmIds));
            businessResult = new BusinessResult();
            // The null argument is passed in the DAL call's second position; Load and
            // DeleteFromHarvestYearIds pass null in the same place.
            EffluentStockSynthesisDalService.DeleteFromFarmIds(farmIds, null, businessResult);
        }

        public void DeleteFromHarvestYearIds(List<Guid> harvestYearIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, nameof(harvestYearIds));
            businessResult = new BusinessResult();
            EffluentStockSynthesisDalService.DeleteFromHarvestYearIds(harvestYearIds, null, businessResult);
        }

        public EffluentStockSynthesis Load(EffluentStockSynthesisFilter filter, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            businessResult = new BusinessResult();
            return EffluentStockSynthesisDalService.Load(filter, null, businessResult);
        }

        public void Save(EffluentStockSynthesisCollection effluentStockSynthesisCollection, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(effluentStockSynthesisCollection, nameof(effluentStockSynthesisCollection));
            businessResult = new BusinessResult();
            EffluentStockSynthesisDalService.Save(effluentStockSynthesisCollection, businessResult);
        }

        /// <summary>
        /// Sums QuantityN over the standardized organic fertilizer quantities stored for one farm
        /// and harvest year.
        /// </summary>
        public BusinessResult<decimal> CalculateTotalStandardizedOrganicFertilizerQuantityN(Guid farmId, Guid harvestYearId)
        {
            BusinessResult<decimal> result = new BusinessResult<decimal>();

            BusinessResult<IEnumerable<StandardizedOrganicFertilizerQuantity>> standardizedOrganicFertilizerQuantitiesResult = _effluentStockDalService.GetStandardizedOrganicFertilizerQuantities(farmId, harvestYearId);
            // Merging copies the DAL call's outcome into the returned result, so a failed read
            // makes IsSuccess false and the method returns before touching Value.
            result.Merge(standardizedOrganicFertilizerQuantitiesResult);
            if (!result.IsSuccess)
            {
                return result;
            }

            // When no quantities are found the total is set to zero explicitly instead of being
            // computed from the sequence.
            if (standardizedOrganicFertilizerQuantitiesResult.Value.IsNullOrEmpty())
            {
                result.Value = decimal.Zero;
                return result;
            }

            // For example, two quantities with QuantityN 12.5 and 7.5 give a Value of 20.
            result.Value = standardizedOrganicFertilizerQuantitiesResult.Value.Select(q => q.QuantityN).Sum();
            return result;
        }
    }
}
