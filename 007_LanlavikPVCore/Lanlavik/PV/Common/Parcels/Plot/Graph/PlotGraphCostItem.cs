using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>A cost of a plot's cost graph: the economic item, its label and its value.</summary>
    public class PlotGraphCostItem
    {
        public Guid EconomicItemId { get; set; }

        public string Label { get; set; }

        public decimal Value { get; set; }
    }
}
