/*
 * Declares effluent stock synthesis operations: delete by synthesis ids, farm ids or harvest year
 * ids, load by filter, save a collection, and compute a decimal total for one farm and harvest
 * year.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>Contract of InputEffluentStockSynthesisService: its public methods.</summary>
    public interface IInputEffluentStockSynthesisService
    {
        void Delete(List<Guid> effluentStockSynthesisIds, out BusinessResult businessResult);

        void DeleteFromFarmIds(List<Guid> farmIds, out BusinessResult businessResult);

        void DeleteFromHarvestYearIds(List<Guid> harvestYearIds, out BusinessResult businessResult);

        /// <summary>
        /// Returns a single EffluentStockSynthesis, not a collection, with the outcome in the out
        /// BusinessResult.
        /// </summary>
        EffluentStockSynthesis Load(EffluentStockSynthesisFilter filter, out BusinessResult businessResult);

        void Save(EffluentStockSynthesisCollection effluentStockSynthesisCollection, out BusinessResult businessResult);

        BusinessResult<decimal> CalculateTotalStandardizedOrganicFertilizerQuantityN(Guid farmId, Guid harvestYearId);
    }
}
