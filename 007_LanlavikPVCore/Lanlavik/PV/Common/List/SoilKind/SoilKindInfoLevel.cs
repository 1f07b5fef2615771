using System;

namespace Lanlavik.PV.Common.List.SoilKind
{
    /// <summary>How much of a soil kind a lookup loads: the id alone, the id and code, or everything (None).</summary>
    [Flags]
    public enum SoilKindInfoLevel
    {
        None = 0,
        Id = 1,
        OnlyIdCode = 2,
        /// <summary>The soil kinds with their fertilizer kind (everything is read, as for None).</summary>
        FertilizerKind = 4
    }
}
