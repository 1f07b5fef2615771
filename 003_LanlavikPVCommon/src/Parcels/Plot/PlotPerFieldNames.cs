namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.PlotPer the plot query names (through nameof).</summary>
    public enum PlotPerFieldNames
    {
        OFAGCropId
    }
}
