using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>The parts of a specification to load or save with it (flags); NoCache asks for a load past the client's cache.</summary>
    [Flags]
    public enum SpecificationInfoLevel
    {
        None = 0,
        Basic = 1,
        Specification = 2,
        Crop = 4,
        CropGroup = 8,
        ExcludedCrop = 16,
        ExcludedCrops = 32,
        FertiCeiling = 64,
        ActiveSubstanceRestriction = 128,
        PlatformConsent = 256,
        NoCache = 512,
        All = Basic | Specification | Crop | CropGroup | ExcludedCrop | ExcludedCrops | FertiCeiling | ActiveSubstanceRestriction | PlatformConsent
    }
}
