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
        Reference = 8192,
        CatalogModificationVerification = 16384,
        // Names the crop deletion and the crop lookups of the prints give: the species and aspect come with the default
        // level, the information of the prints with the additional one.
        BotanicalSpeciesId = Default,
        AspectId = Default,
        LOAD_VATINFO = AdditionalInfoCropLevel,
        Crop = Description,
        CropDescriptionData = Description,
        CropDescriptionFertilizerValue = FertiInfoOnly,
        // The levels the fertilizing loads ask of the crop lookups (their LookupCropInfoLevels): the description (kind, list data), the fertilizing data and elements.
        CropKind = Description,
        BasicInfoForList = Description,
        FertilizerData = FertiInfoOnly,
        Element = FertiInfoOnly,
        // The plot services' crop lookups: the description (basic, simple: no associations), the label (the reference
        // crop's name), or nothing.
        BasicData = Description,
        Simple = Description,
        ReferenceCultureName = Label,
        Nothing = None,
        // The import's crop lookups: the crop's key and label and its units (the description), its usage (the species
        // and aspect of the default level), the reference crop's information, its ferti crop, and its residue yield
        // unit (the additional information).
        IdLabelImportKey = Description,
        Instances = Description,
        Unit = Description,
        CropUsage = Default,
        ReferentialInformations = Reference,
        FertiCrop = FertiIdsOnly,
        ResidueYieldUnit = AdditionalInfoCropLevel,
        // The plot, grouped plot and specification screens' crop lookups (008 Parcels): the description (the crop's
        // kind, species and family, the crops in use), the crop's PAC information, its picture (additional
        // information), or every level (the specification's crops).
        Base = Description,
        BaseInfo = Description,
        Essential = Description,
        Type = Description,
        Specie = Description,
        CropFamily = Description,
        Enterprise = Description,
        UsedCrop = Description,
        Minimal = Description,
        SimpleWithShowHiddenAndPreference = Description,
        InCropInformation = PACSpecification,
        Picture = AdditionalInfoCropLevel,
        // The action screens' crop lookups: the crop's unit and species (the description), or the default level; the
        // business object import's crop lookup also asks for the crop's label (the reference crop's name).
        UnitAndBotSpecies = Description,
        DefaultInfoLevels = Default,
        Language = Label,
        All = Description | Assosiations | FertiCompleteInfo | FertiBotanicalSpeciesTreatment | CodeFertiCropCropLevel
            | AdditionalInfoCropLevel | Label | PACSpecification | PurchasingErp | CropMainYieldHarvestRules | CropExport
            | Reference,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        ReadOnly = 32768,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        BOTANICAL_SPECIES = Description,
        BaseData = Description,
        CROP_NAME = Label,
        // The crop screen's check pass before a species change: the usage checks the crop service runs for it.
        ChangeBotanicalSpecies = CatalogModificationVerification,
        EXPORTS = CropExport,
        GrowthStages = 65536,
        GROWTH_STAGES = GrowthStages,
        GrossGrowthStage = 131072,
        GrowthStage = GrowthStages,
        LookupCrop = Description,
        NAMES = Label,
        NONE = None,
        OFAG_PERCODE_NORM = 262144,
        ObligationHarvest = 524288,
        PAC_CROP_ID = PACSpecification,
        Varieties = 1048576,
        VARIETIES = Varieties,
        Variety = Varieties,
        // The crop screens' names: every level (All), the description (CropInfo1, General), the label alone (Minimal),
        // the OFAG and norm crops (IsOFAG, NORM, OFAG_PERCODE).
        CropInfo1 = Description,
        General = Description,
        IsOFAG = OFAG_PERCODE_NORM,
        NORM = OFAG_PERCODE_NORM,
        OFAG_PERCODE = OFAG_PERCODE_NORM,
        // The business filters' crop lookups (plots, ferti plots): the crop alone, its description without associations.
        OnlyCrop = Description,
        // The ferti screen's crop lookups: the active crops (not hidden) and the real ones (no generic crop), the
        // base level (Level_0: the crop alone), the yield unit (the description), the feed balance category and the
        // legal reference of the crop (the next free bits), the technical data (the fertilizing data).
        Active = 4194304,
        Real = 8388608,
        Level_0 = None,
        YieldUnit = Description,
        FeedBalanceCategory = 16777216,
        LegalReference = 33554432,
        Technical = FertiInfoOnly,
        // The action and import screens' crop lookups: the description (the action filter's crops of plots, the crops of
        // the rotations of the action's plots, the list of crops, the crops offered to an import's association), or
        // the default level with the crop's symbol and the usual map display (species and aspect).
        Parcel = Description,
        CurrentAllPlantRotation = Description,
        BasicInfo = Description,
        HasCropInfo = Description,
        Symbol = Default,
        DisplayUsalGISInfo = Default,
        // The ferti screen's legend and previous intake retake: the crop's description (its range, aspect and yield
        // unit for the cropping-plan legend; the crop itself for the retaken intakes).
        Range = Description,
        Yield = YieldUnit,
        CROPDESCRIPTION = Description,
        /// <summary>The active substance screen's crop lookup: the crop with its botanical species (the description).</summary>
        BotanicalSpecies = Description
    }
}
