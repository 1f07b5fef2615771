using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Kinds of the surfaces of a plot an action or a lookup works on: the whole plot, a block or a network, a
    /// spreading surface (SPE), the total surface, or a ZNT kind's surface (the loads name it Others, the screens ZNT).</summary>
    [Flags]
    public enum SurfaceKinds
    {
        None = 0,
        Plot = 1,
        Block = 2,
        Network = 4,
        SPE = 8,
        Total = 16,
        Others = 32,
        ZNT = Others,
        /// <summary>The name the surface kind DAL gives the ZNT surfaces (ZNT or MAP rows).</summary>
        MAP = Others,
        /// <summary>Not known yet (a surface kind the lookup has not resolved).</summary>
        Unknow = 64,
        // The plot lookups' names: the spreading (Spe) and the other prohibited-spreading (Ie) surfaces, the ZNT ones (Zht).
        Spe = SPE,
        // The console merge's names: the spreading plan's surfaces (Spe) and the parcel-level prohibited spreading ones
        // (Ie); a cadastral surface is a kind of its own (number chosen). Declared before Ie so that the kinds' names
        // (ToString, whose first letter is the PC format's identifier code) stay Spe, Ie and Zht.
        Plan = Spe,
        Parcellary = 128,
        Cadastral = 512,
        Ie = 128,
        Zht = Others,
        /// <summary>A surface kind under a special rule (code 100: the agreed insurance surface); number chosen.</summary>
        SpecialRule = 256,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        MinSurface = 1024,
        Speading = 2048,
        TotalPlot = 4096,
        Vergee = 8192,
        Zones = 16384
    }
}
