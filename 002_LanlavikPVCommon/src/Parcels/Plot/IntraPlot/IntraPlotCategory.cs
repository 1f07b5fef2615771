using System;

namespace Lanlavik.PV.Common.Parcels.Plot.IntraPlot
{
    /// <summary>A category of intra-plot data of a plot (PV.IntraPlotCategory).</summary>
    public class IntraPlotCategory
    {
        public Guid Id { get; set; }
    }
}
