using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>The parts of a crop loaded with it.</summary>
    [Flags]
    public enum CropInfoLevels
    {
        None = 0,
        Description = 1,
        Assosiations = 2,
        FertiCompleteInfo = 4,
        FertiIdsOnly = 8,
        FertiInfoOnly = 16,
        FertiBotanicalSpeciesTreatment = 32,
        CodeFertiCropCropLevel = 64,
        AdditionalInfoCropLevel = 128,
        Label = 256,
        PACSpecification = 512,
        PurchasingErp = 1024,
        CropMainYieldHarvestRules = 2048,
        CropExport = 4096,
        Default = Description,
        Crop = Description,
        CropDescriptionData = Description,
        CropDescriptionFertilizerValue = FertiInfoOnly
    }
}
