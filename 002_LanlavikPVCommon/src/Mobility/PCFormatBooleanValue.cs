namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>A boolean as the PC exchange format writes it.</summary>
    public enum PCFormatBooleanValue
    {
        No = 0,
        Yes = 1,
        False = No,
        True = Yes
    }
}
