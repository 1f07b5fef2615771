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

        public decimal EndingStockPrevious { get; set; }

        public decimal EndingStock { get; set; }

        public decimal? WeightedAveragePrice { get; set; }

        public decimal EndingStockPrice { get; set; }

        public decimal TotalConsumption { get; set; }

        public decimal TotalInvoice { get; set; }

        public decimal TotalGapInventory { get; set; }

        public decimal TotalPicked { get; set; }

        public bool IsSupplyUsed { get; set; }

        public string FarmName { get; set; }

        public string SupplyKindName { get; set; }

        public string SupplyName { get; set; }

        public string UnitSupply { get; set; }

        public decimal Conversion { get; set; }

        public string BotanicalSpeciesName { get; set; }

        public DateTime? LastDateForUse { get; set; }

        /// <summary>The ending stock cannot be: it is below zero (more consumed than held), which the stock screen warns of.</summary>
        public bool IsStockNotConsistency => EndingStock < 0;
    }
}
