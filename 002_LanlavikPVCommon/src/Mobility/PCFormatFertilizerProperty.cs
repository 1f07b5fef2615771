namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the fertilizer nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatFertilizerProperty
    {
        Guid,
        LimeRate,
        MagnesiumRate,
        NitrogenRate,
        PhosphorusRate,
        PotassiumRate,
        SulfurRate
    }
}
