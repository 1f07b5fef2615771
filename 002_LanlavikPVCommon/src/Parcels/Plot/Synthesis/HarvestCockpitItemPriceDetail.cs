using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The price part of a harvest cockpit line: the average price, the previous one and the average unit price.</summary>
    public class HarvestCockpitItemPriceDetail
    {
        public decimal AveragePrice { get; set; }

        public decimal AverageUnitPrice { get; set; }

        public decimal PreviousAveragePrice { get; set; }
    }
}
