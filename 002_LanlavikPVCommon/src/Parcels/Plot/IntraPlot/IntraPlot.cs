namespace Lanlavik.PV.Common.Parcels.Plot.IntraPlot
{
    /// <summary>The intra-plot data of a plot: its data sources grouped by category.</summary>
    public class IntraPlot
    {
        public IntraPlotCategoryCollection IntraPlotDataCategories { get; set; }
    }
}
