using System;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>The parts of a harvest loaded with it.</summary>
    [Flags]
    public enum HarvestInfoLevels
    {
        None = 0,
        Description = 1,
        All = Description,
        HarvestDescription = 2,
        Unit = 4,
        HarvestCropMainHarvestRule_LoadCropMainUnitDescription = 8
    }
}
