namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the action support farm labor nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatActionSupportFarmLaborProperty
    {
        CurrentId
    }
}
