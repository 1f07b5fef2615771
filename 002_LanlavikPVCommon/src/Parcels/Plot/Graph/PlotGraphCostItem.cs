using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>A cost of the plot's cost graph: the economic item and its value.</summary>
    public class PlotGraphCostItem
    {
        public Guid EconomicItemId { get; set; }

        public string Label { get; set; }

        public decimal? Value { get; set; }
    }
}
