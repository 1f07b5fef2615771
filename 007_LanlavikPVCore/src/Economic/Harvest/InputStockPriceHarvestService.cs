/*
 * Service facade over StockPriceHarvestDalService for loading, updating and detailing harvest
 * stock prices; each call passes null as the connection and returns the business result.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Harvest;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	public class InputStockPriceHarvestService : Lanlavik.ServiceModel.ServiceBase, IInputStockPriceHarvestService
    {
        public BusinessResult<StockPriceHarvestCollection> Load(StockPriceHarvestFilter filter)
        {
            var bf = new BusinessResult<StockPriceHarvestCollection>();

            StockPriceHarvestCollection stockPriceHarvests = StockPriceHarvestDalService.Load(filter, null, bf);
            // Value is set from the loader even when bf reports a failure.
            bf.Value = stockPriceHarvests;

            return bf;
        }

        public BusinessResult UpdatePriceHarvests(StockPriceHarvestCollection stockPriceHarvests)
        {
            var bf = new BusinessResult();
            StockPriceHarvestDalService.UpdatePriceHarvests(stockPriceHarvests, null, bf);
            return bf;
        }

	    public BusinessResult<StockPriceHarvest> LoadDetail(StockPriceHarvest stock)
	    {
            return StockPriceHarvestDalService.LoadDetail(stock, null);
	    }
    }
}
