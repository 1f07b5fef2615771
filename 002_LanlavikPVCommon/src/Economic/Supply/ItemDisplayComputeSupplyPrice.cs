using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>A line of the display of a supply price computation: an output and one of the inputs it is taken from.</summary>
    public class ItemDisplayComputeSupplyPrice
    {
        public DateTime? OutputDate { get; set; }

        /// <summary>The kind of the output, on the first line of each output (Undefined on the lines of its other inputs).</summary>
        public ItemKind OutputKind { get; set; }

        public decimal? OutputQuantity { get; set; }

        public DateTime? InputDate { get; set; }

        public string InputHarvestYearName { get; set; }

        public ItemKind InputKind { get; set; }

        public decimal? InputPrice { get; set; }

        public decimal? InputQuantity { get; set; }

        public decimal? Conversion { get; set; }

        /// <summary>The date of the output, on every line of it (the print selects the lines of a period by it).</summary>
        public DateTime? RealOutputDate { get; set; }
    }
}
