using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>The parts of the units loaded: which kinds, and their results.</summary>
    [Flags]
    public enum UnitsInfoLevels
    {
        Default = 0,
        UnitDistance = 1,
        UnitSurface = 2,
        Medium = 4,
        Results = 8,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Identification = 16
    }
}
