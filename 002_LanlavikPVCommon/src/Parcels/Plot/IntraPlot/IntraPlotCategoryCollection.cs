using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.IntraPlot
{
    /// <summary>The intra-plot data categories of a plot.</summary>
    public class IntraPlotCategoryCollection : List<IntraPlotCategory>
    {
    }
}
