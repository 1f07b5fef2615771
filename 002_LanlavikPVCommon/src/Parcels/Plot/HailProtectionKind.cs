namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>How a vine plot is protected against hail.</summary>
    public enum HailProtectionKind
    {
        None = 0,
        NoProtection = 1
    }
}
