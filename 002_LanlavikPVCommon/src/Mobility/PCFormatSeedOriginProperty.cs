namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the seed origin nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatSeedOriginProperty
    {
        Id,
        LocalName
    }
}
