using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>A fertilizing element of the plot's graph: estimated and realized values.</summary>
    public class PlotGraphFertiItem
    {
        public decimal? EstimatedValue { get; set; }

        public int? FertiElementId { get; set; }

        public decimal? RealizedValue { get; set; }
    }
}
