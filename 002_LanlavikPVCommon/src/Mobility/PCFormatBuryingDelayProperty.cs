namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the burying delay nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatBuryingDelayProperty
    {
        Id
    }
}
