namespace Lanlavik.PV.Common.List.ZNT
{
    /// <summary>What an untreated zone (ZNT) of this kind protects: water or homes.</summary>
    public enum ZntKindKind
    {
        Aqua = 1,
        Residential = 2
    }
}
