namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.MapObject the plot query names (through nameof).</summary>
    public enum MapObjectFieldNames
    {
        ObjectBusinessKindId,
        SheetId,
        SpatialReferenceSystemId
    }
}
