namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.CuadernoPlot the plot query names (through nameof).</summary>
    public enum CuadernoPlotFieldNames
    {
        AgriculturalActivityDetailId,
        CoverKindId,
        CuadernoCropKindId,
        PlotId
    }
}
