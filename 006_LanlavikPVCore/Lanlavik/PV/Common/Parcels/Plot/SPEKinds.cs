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
        LiquidSPE = LiquidManureSPE,
        // The surface kinds the device sync sorts and sends (PV.SurfaceKind.Code, the number as text).
        OverallSPESurface = 7,
        HTHighGlassArea = 8,
        HTHighNonGlassArea = 9,
        Residential = 10,
        SPE_kind_soil = 11,
        SPE_kind_area = 12,
        SPE_kind_walking_generator = 13,
        // The kinds the surface lookup asks for as flags (PV_System.SPEKind.Code, one bit each, past the numbers above):
        // the prohibited-spreading kinds (Ie, lines, points, plots), both at once, and the spreading one; numbers chosen.
        Ie = 16,
        IeLine = 32,
        IePonctual = 64,
        IePlot = 128,
        IeSpe = 256,
        Spe = 512,
        // The spreading kinds the plot surface load reads (PV_System.SPEKind.Code): the three index kinds, and with the
        // extended rules the localisation and the suitable soil; numbers chosen, past the bits above.
        Index1 = 1024,
        Index2 = 2048,
        Index3 = 4096,
        Localization = 8192,
        SuitableSoil = 16384,
        Backing = 16385,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Liquid = LiquidManure,
        SPELiquidManure = LiquidManureSPE,
        SPEManure = ManureSPE,
        SPEOther = OtherSPE,
        SPESolidMineral = 16386,
        Solid = Manure,
        // The spreading unit module's French names of the three SPE kinds (manure, liquid manure, other), whose
        // exclusion causes fill the unit's three SPE surfaces in that order.
        Fumier = ManureSPE,
        Liquide = LiquidManureSPE,
        Autre = OtherSPE,
        // The spreading tool's kinds of the excluded areas and exclusion zones by their width (4, 6 and 20 metres);
        // numbers chosen past the others.
        Spe4m = 16387,
        Spe6m = 16388,
        Spe20m = 16389
    }
}
