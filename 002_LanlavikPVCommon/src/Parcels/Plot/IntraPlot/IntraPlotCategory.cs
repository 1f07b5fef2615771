using System;

namespace Lanlavik.PV.Common.Parcels.Plot.IntraPlot
{
    /// <summary>A category of intra-plot data of a plot (PV.IntraPlotCategory), with the data sources of the plot in it.</summary>
    public class IntraPlotCategory
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public IntraPlotDataSourceCollection IntraPlotDataSources { get; set; }
    }
}
