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
        Parent = 16,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        EXTERNAL_THIRD_CITIES = 32,
        EXTERNAL_THIRD_COLLECTION = 64,
        EXTERNAL_THIRD_STANDARD_INFORMATION = 128,
        Jacket = 256,
        Minimum = Base
    }
}
