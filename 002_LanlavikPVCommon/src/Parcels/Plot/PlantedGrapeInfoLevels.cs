using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// The parts of a planted grape loaded: its own columns (Base, the client's ComplementOrdinary) and its Spanish
    /// notebook data (Cuaderno, the client's CuadernoPlantedGrape); none asked loads all.
    /// </summary>
    [Flags]
    public enum PlantedGrapeInfoLevels
    {
        None = 0,
        Base = 1,
        Cuaderno = 2,
        All = Base | Cuaderno,
        ComplementOrdinary = Base,
        CuadernoPlantedGrape = Cuaderno,
    }
}
