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

        public System.Collections.Generic.List<ItemStockPriceHarvest> Items { get; set; } = new System.Collections.Generic.List<ItemStockPriceHarvest>();

        public decimal BeginStock { get; set; }

        public decimal EndingStock { get; set; }

        public decimal? Production { get; set; }

        public decimal? Delivered { get; set; }

        public decimal? UnStocked { get; set; }

        public decimal? PickedAndAutoconsumed { get; set; }

        public decimal? AveragePrice { get; set; }

        /// <summary>The harvest has a stock movement in the harvest year.</summary>
        public bool IsHarvestUsed { get; set; }

        public string FarmName { get; set; }

        public string HarvestName { get; set; }

        public short? VegetalProductId { get; set; }

        public Guid UnitId { get; set; }

        public string UnitHarvest { get; set; }

        public decimal? Conversion { get; set; }

        public string BotanicalSpeciesName { get; set; }
    }
}
