using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.IntraPlot
{
    /// <summary>The intra-plot data sources of a category.</summary>
    public class IntraPlotDataSourceCollection : List<IntraPlotDataSource>
    {
    }
}
