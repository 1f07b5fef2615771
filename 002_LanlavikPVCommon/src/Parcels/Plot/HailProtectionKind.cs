namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>How a vine plot is protected against hail (the nets the planted-grape lookup offers; numbers chosen).</summary>
    public enum HailProtectionKind
    {
        None = 0,
        NoProtection = 1,
        AntiHailNetIridium = 2,
        AntiHailNetBluePearl = 3,
        AntiHailNetTitaniumCarbon = 4,
        AntiHailNetTime2010 = 5,
        AntiHailNetAlliance2Machine = 6,
        AntiHailNetAlliance2Metal = 7,
        AntiHailNetSniper = 8,
        AntiHailNetProtection = 9,
        AntiHailNetDefliec = 10
    }
}
