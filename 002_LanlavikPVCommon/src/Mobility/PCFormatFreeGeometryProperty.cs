namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the free geometry nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatFreeGeometryProperty
    {
        GeneralProperty,
        MapData,
        MapObjectId
    }
}
