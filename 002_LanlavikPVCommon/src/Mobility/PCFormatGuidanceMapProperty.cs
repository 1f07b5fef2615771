namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the guidance map nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatGuidanceMapProperty
    {
        CurrentReferenceLineId,
        DefMapData,
        GuidanceId,
        GuidanceParcelRef,
        Id
    }
}
