namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.PlotCropCycle the plot query names (through nameof).</summary>
    public enum PlotCropCycleFieldNames
    {
        PlotId
    }
}
