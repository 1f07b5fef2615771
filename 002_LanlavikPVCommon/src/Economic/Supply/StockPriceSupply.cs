using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The stock and price of a supply for a farm and a harvest year, with the stock movements it is computed from.</summary>
    public class StockPriceSupply
    {
        public Guid SupplyId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public decimal? Price { get; set; }

        public ItemStockPriceSupplyCollection ItemStockPriceSupplies { get; set; } = new ItemStockPriceSupplyCollection();

        public decimal? EndingStockPrevious { get; set; }

        public decimal? EndingStock { get; set; }
    }
}
