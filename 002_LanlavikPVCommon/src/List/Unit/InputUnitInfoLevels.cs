namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>What an update of a unit also does, as flags: check whether the unit is used, give it the same
    /// conversion factor as its consistent unit.</summary>
    [System.Flags]
    public enum InputUnitInfoLevels
    {
        None = 0,
        VerifyUnitUsed = 1,
        UseSameConversionFactorAsConsistentUnit = 2
    }
}
