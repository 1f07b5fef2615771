namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.FertiPlot the plot query names (through nameof).</summary>
    public enum FertiPlotFieldNames
    {
        PlotId
    }
}
