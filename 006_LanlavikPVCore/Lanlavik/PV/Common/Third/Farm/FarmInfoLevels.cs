using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>The parts of a farm loaded with it.</summary>
    [Flags]
    public enum FarmInfoLevels
    {
        None = 0,
        Farm = 1,
        FarmGroupInformations = 2,
        CompanyInfo = 4,
        Specifications = 8,
        Localisation = 16,
        Generalities = Farm,
        GroupingEffectifSirenAspect = 32,
        ThirdFirmUnicity = 64,
        Land = 128,
        ExternalSystemCode = 256,
        Aspects = 512,
        All = 1024
    }
}
