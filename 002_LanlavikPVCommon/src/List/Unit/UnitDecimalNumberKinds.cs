namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>How the number of decimals shown for a plot kind's surface unit is given (the unit settings' view names
    /// it; no value but the default is named by the code).</summary>
    public enum UnitDecimalNumberKinds
    {
        None = 0
    }
}
