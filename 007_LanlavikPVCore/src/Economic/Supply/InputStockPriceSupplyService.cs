/*
 * Exposes stock price operations for supplies as a service, passing every call on to
 * StockPriceSupplyDalService and returning the result.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public class InputStockPriceSupplyService : ServiceBase, IInputStockPriceSupplyService
    {
        public BusinessResult<StockPriceSupplyCollection> Load(StockPriceSupplyFilter filter)
        {
            return StockPriceSupplyDalService.Load(filter);
        }

        public BusinessResult<StockPriceSupply> LoadDetail(StockPriceSupply stock)
        {
            // The second argument is passed as null here and in the calls below.
            return StockPriceSupplyDalService.LoadDetail(stock, null);
        }

        public BusinessResult UpdatePriceSupplies(StockPriceSupplyCollection stockPriceSupplies)
        {
            // The DAL call reports into this new result instead of returning one, so any errors
            // reach the caller through it.
            var businessResult = new BusinessResult();
            StockPriceSupplyDalService.UpdatePriceSupplies(stockPriceSupplies, null, businessResult);
            return businessResult;
        }

        public BusinessResult<DisplayComputeSupplyPrice> LoadDisplayComputeSupplyPrice(Guid supplyId, Guid farmId, Guid harvestYearId)
        {
            return StockPriceSupplyDalService.LoadDisplayComputeSupplyPrice(supplyId, farmId, harvestYearId, null);
        }

        public BusinessResult RetrieveSupplyPrices(List<Guid> supplyPricesToLoad, DefaultFilterSettings filter, Guid previousHarvestYearId)
        {
            return StockPriceSupplyDalService.RetrieveSupplyPrices(supplyPricesToLoad, filter, previousHarvestYearId, null);
        }
    }
}
