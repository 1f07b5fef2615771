namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.SimplePlotDescription the plot query names (through nameof).</summary>
    public enum SimplePlotDescriptionFieldNames
    {
        PlotId
    }
}
