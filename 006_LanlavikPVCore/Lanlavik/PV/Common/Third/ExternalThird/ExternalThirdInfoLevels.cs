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
        Common = 8,
        /// <summary>The external third's parent (its company or farm group), as the import loads a farm's thirds.</summary>
        Parent = 16
    }
}
