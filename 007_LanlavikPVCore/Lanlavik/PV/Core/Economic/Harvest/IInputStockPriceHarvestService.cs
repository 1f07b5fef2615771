/*
 * Declares loading stock harvest prices by filter, loading the detail of one entry passed in, and
 * saving a collection of updated prices.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Harvest;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    /// <summary>Contract of InputStockPriceHarvestService: its public methods.</summary>
    public interface IInputStockPriceHarvestService
    {
        BusinessResult<StockPriceHarvestCollection> Load(StockPriceHarvestFilter filter);

        BusinessResult UpdatePriceHarvests(StockPriceHarvestCollection stockPriceHarvests);

        BusinessResult<StockPriceHarvest> LoadDetail(StockPriceHarvest stock);
    }
}
