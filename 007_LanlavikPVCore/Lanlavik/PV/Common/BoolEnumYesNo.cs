namespace Lanlavik.PV.Common
{
    /// <summary>A yes/no flag as the small integer columns store it (1 yes, 0 no).</summary>
    public enum BoolEnumYesNo
    {
        No = 0,
        Yes = 1
    }
}
