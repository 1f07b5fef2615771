using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>The parts of a farm loaded or saved with it (All: every part).</summary>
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
        /// <summary>The farm's third columns (identification, telephone...).</summary>
        FarmThird = 2048,
        /// <summary>The farmers of the farm (FarmerIds).</summary>
        Labor = 4096,
        /// <summary>The PER data of the farm by harvest year (FarmPERs).</summary>
        Crop = 8192,
        /// <summary>The plant and livestock health data (FarmPLVH).</summary>
        PLVH = 16384,
        /// <summary>How many synchronisation baskets hold each farm (loaded with the right of function 154).</summary>
        Benefit = 32768,
        FarmBenefit = 65536,
        FarmCharacteristics = 131072,
        FarmOAD = 262144,
        CuadernoInfo = 524288,
        All = Farm | FarmGroupInformations | CompanyInfo | Specifications | Localisation | GroupingEffectifSirenAspect | ThirdFirmUnicity
            | Land | ExternalSystemCode | Aspects | 1024 | FarmThird | Labor | Crop | PLVH | Benefit | FarmBenefit | FarmCharacteristics
            | FarmOAD | CuadernoInfo,

        // The names the saves and the client give the same parts.
        Specification = Specifications,
        ThirdFarmer = Labor,
        FarmerIds = Labor,
        FarmPERs = Crop,
        FarmBenefits = FarmBenefit,
        FarmCharacteristic = FarmCharacteristics,
        FarmOADs = FarmOAD,
        /// <summary>The farm's third identification the farm rules check (SIRET and PAC numbers).</summary>
        NationalIdentification = FarmThird,
        WithCharacteristic = FarmCharacteristics,
        /// <summary>The customer code of the farm's group, which the import checks with the group.</summary>
        CustomeCode = FarmGroupInformations,
        /// <summary>The farm row alone (its farm group, which an import asks for).</summary>
        Parent = Farm,
        /// <summary>The farms the PC-format settings sync sends with their commercial relation (their company).</summary>
        CommercialRelationService = CompanyInfo,
        // The specification services' names: the farms' specifications, and the farm's third (name, national
        // identification) with its description (the farm row and its farm group).
        SpecificationDetails = Specifications,
        ThirdCommon = FarmThird,
        Description = Farm,
        ArableAreas = 1048576,
        Characteristics = 2097152,
        Contacts = 4194304,
        Details = 8388608,
        Managers = 16777216,
        WaterUsePermits = 33554432,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Plot = 1024,
        Synthesis = 67108864,
        // The farm screen's names of the parts its save sends (those modified) and its loads ask: the farm row, its
        // third, its farmers (whose load the farmers' tab asks too), benefits, characteristics, Cuaderno and OAD data,
        // and the Mileos data (the next free bit).
        NONE = None,
        FARM_DESCRIPTION = Farm,
        FARM_THIRD_DESCRIPTION = FarmThird,
        FARM_JOIN_ENTITIES = Labor,
        GeographyAndBoundariesPlots = Labor,
        FARM_BENEFIT = FarmBenefit,
        FARM_CHARACTERISTIC = FarmCharacteristics,
        CUADERNO_INFO = CuadernoInfo,
        FARM_OAD = FarmOAD,
        FARM_MILEOS = 134217728,
        /// <summary>The load tests' name of the farm screen's load: every level, the labours with the rest.</summary>
        AllLabor = All,
        /// <summary>The islet load tests' name of the farms' third descriptions.</summary>
        FarmThirdDescription = FarmThird
    }
}
