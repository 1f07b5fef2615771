namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the ref line nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatRefLineProperty
    {
        Id,
        MapObjectId,
        MapObjectWkb,
        PlotId,
        ReferenceLineId,
        Wkb
    }
}
