using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>The parts of a third loaded with it.</summary>
    [Flags]
    public enum ThirdInfoLevels
    {
        None = 0,
        ThirdDescription = 1
    }
}
