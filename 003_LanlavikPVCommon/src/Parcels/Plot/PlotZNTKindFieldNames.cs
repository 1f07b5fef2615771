namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.Plot_ZNTKind the plot query names (through nameof).</summary>
    public enum PlotZNTKindFieldNames
    {
        PlotId,
        ZNTKindId
    }
}
