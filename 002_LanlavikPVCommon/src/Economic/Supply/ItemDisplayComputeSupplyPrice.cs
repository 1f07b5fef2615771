using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>A line of the display of a supply price computation: an output and one of the inputs it is taken from.</summary>
    public class ItemDisplayComputeSupplyPrice
    {
        public DateTime? OutputDate { get; set; }

        public ItemKind? OutputKind { get; set; }

        public decimal? OutputQuantity { get; set; }

        public DateTime? InputDate { get; set; }

        public string InputHarvestYearName { get; set; }

        public ItemKind InputKind { get; set; }

        public decimal? InputPrice { get; set; }

        public decimal? InputQuantity { get; set; }

        public decimal? Conversion { get; set; }
    }
}
