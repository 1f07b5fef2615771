namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the farm labor team nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatFarmLaborTeamProperty
    {
        Id
    }
}
