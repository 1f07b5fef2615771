namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.FertiPlot_FertiMethod the plot query names (through nameof).</summary>
    public enum FertiMethodFieldNames
    {
        FertiMethodId
    }
}
