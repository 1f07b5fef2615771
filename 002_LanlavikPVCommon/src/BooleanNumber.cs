namespace Lanlavik.PV.Common
{
    /// <summary>A yes/no value stored as a number (0 or 1).</summary>
    public enum BooleanNumber : short
    {
        No = 0,
        Yes = 1
    }
}
