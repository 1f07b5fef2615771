using System;

namespace Lanlavik.PV.Common.List.SoilKind
{
    /// <summary>How much of a soil kind a lookup loads: the id alone, the id and code, or everything (None).</summary>
    [Flags]
    public enum SoilKindInfoLevel
    {
        None = 0,
        Id = 1,
        OnlyIdCode = 2
    }
}
