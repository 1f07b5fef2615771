/*
 * Declares supply stock price operations: a filtered load, a detail load for one entry, a bulk
 * update, the displayed computed price for one supply, farm and harvest year, and retrieval of
 * chosen supply prices from a previous harvest year under default filter settings.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>Contract of InputStockPriceSupplyService: its public methods.</summary>
    public interface IInputStockPriceSupplyService
    {
        BusinessResult<StockPriceSupplyCollection> Load(StockPriceSupplyFilter filter);

        BusinessResult<StockPriceSupply> LoadDetail(StockPriceSupply stock);

        BusinessResult UpdatePriceSupplies(StockPriceSupplyCollection stockPriceSupplies);

        BusinessResult<DisplayComputeSupplyPrice> LoadDisplayComputeSupplyPrice(Guid supplyId, Guid farmId, Guid harvestYearId);

        BusinessResult RetrieveSupplyPrices(List<Guid> supplyPricesToLoad, DefaultFilterSettings filter, Guid previousHarvestYearId);
    }
}
