using System;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>The parts of an external third loaded with it.</summary>
    [Flags]
    public enum ExternalThirdInfoLevels
    {
        None = 0,
        Description = 1,
        Base = 2,
        Aspect = 4,
        Common = 8
    }
}
