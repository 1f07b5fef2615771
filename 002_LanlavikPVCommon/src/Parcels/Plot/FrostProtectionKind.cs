namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>How a vine plot is protected against frost.</summary>
    public enum FrostProtectionKind
    {
        None = 0,
        NoProtection = 1
    }
}
