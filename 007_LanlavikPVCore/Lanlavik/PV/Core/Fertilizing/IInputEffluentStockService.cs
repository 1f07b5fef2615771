/*
 * Declares effluent stock operations: add, load, update, targeted updates of the calculated and
 * estimated production of one stock id, delete, and quantity queries per farm and harvest year.
 * All members but the last report status through an out BusinessResult.
 * GetFertilizerDeliveryNoteResume instead returns a BusinessResult and hands back its two
 * quantities as out decimals.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Contract of InputEffluentStockService: its public methods.</summary>
    public interface IInputEffluentStockService
    {
        void AddEffluentStock(Common.Fertilizing.EffluentStock.EffluentStock effluentStock, out BusinessResult businessResult);

        EffluentStockCollection LoadEffluentStocks(EffluentStockFilter effluentStockFilter, out BusinessResult businessResult);

        void UpdateEffluentStock(Common.Fertilizing.EffluentStock.EffluentStock effluentStock, out BusinessResult businessResult);

        /// <summary>
        /// Changes a single decimal on one stock identified by its Guid, without passing the whole
        /// EffluentStock object.
        /// </summary>
        void UpdateCalculatedProduction(Guid effluentStockId, decimal calculatedProduction, out BusinessResult businessResult);

        void UpdateEstimatedProduction(Guid effluentStockId, decimal estimatedProduction, out BusinessResult businessResult);

        void DeleteEffluentStocks(List<Guid> effluentStockIds, out BusinessResult businessResult);

        decimal GetPreviousHarvestYearStock(Guid fertilizerId, Guid farmId, Guid harvestYearId, out BusinessResult businessResult);

        /// <summary>
        /// Produces two decimals in one call, the manageable and the not manageable N totals, both
        /// as out parameters beside the status.
        /// </summary>
        void GetNTotalQuantity(Guid farmId, Guid harvestYearId, out decimal nTotalManageable, out decimal nTotalNotManageable, out BusinessResult businessResult);

        BusinessResult GetFertilizerDeliveryNoteResume(Guid farmId, Guid harvestYearId, Guid fertilizerId, out decimal importedQuantity, out decimal exportedQuantity);
    }
}
