namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Kinds of areas where spreading is prohibited (SPE), by kind of effluent.</summary>
    public enum SPEKinds
    {
        None = 0,
        ManureSPE = 1,
        LiquidManureSPE = 2,
        OtherSPE = 3,
        SPE_MANURE = ManureSPE,
        SPE_LIQUID_MANURE = LiquidManureSPE,
        SPE_OTHER = OtherSPE,
        Manure = 4,
        LiquidManure = 5,
        Other = 6,
        // The names the spreading unit DAL gives the kinds.
        SPE = ManureSPE,
        LiquidSPE = LiquidManureSPE
    }
}
