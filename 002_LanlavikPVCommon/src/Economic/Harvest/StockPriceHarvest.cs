using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>The stock and price of a harvest for a farm and a harvest year, with the stock movements it is computed from.</summary>
    public class StockPriceHarvest
    {
        public Guid HarvestId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public decimal? Price { get; set; }

        public ItemStockPriceHarvestCollection Items { get; set; } = new ItemStockPriceHarvestCollection();
    }
}
