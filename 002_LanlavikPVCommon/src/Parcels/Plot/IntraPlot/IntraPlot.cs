namespace Lanlavik.PV.Common.Parcels.Plot.IntraPlot
{
    /// <summary>The intra-plot data of a plot: its categories of intra-plot data, each with its data sources.</summary>
    public class IntraPlot
    {
        public IntraPlotCategoryCollection IntraPlotDataCategories { get; set; }
    }
}
