/*
 * Pairs a stock result and a price result for a harvest into one value.
 */
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class HarvestStockPriceResult
    {
        public HarvestStockResult Stock
        {
            get;
            set;
        }

        public HarvestPrice Price
        {
            get;
            set;
        }
    }
}
