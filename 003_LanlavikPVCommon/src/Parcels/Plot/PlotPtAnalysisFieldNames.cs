namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.PlotPtAnalysis the plot query names (through nameof).</summary>
    public enum PlotPtAnalysisFieldNames
    {
        PlotId
    }
}
