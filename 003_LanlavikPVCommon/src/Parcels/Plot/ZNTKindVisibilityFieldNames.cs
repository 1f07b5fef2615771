namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.ZNTKindVisibility the plot query names (through nameof).</summary>
    public enum ZNTKindVisibilityFieldNames
    {
        ZNTKindId
    }
}
