namespace Lanlavik.PV.Common
{
    /// <summary>Kinds of supply, by their id (the TFI treatment type reads Fungicide 19, Generic 20, GenericWithNP 1, Corrector 17).</summary>
    public enum SupplyKinds
    {
        None = 0,
        GenericWithNP = 1,
        Corrector = 17,
        Fungicide = 19,
        Generic = 20,
        Irrigation_2023 = 21,
        OrganicFertilizer,
        SemiSolidManure,
        LiquidManure,
        WastePower,
        MineralFertilizer,
        PowderCalcium,
        Lime,
        SulphuricCalcium,
        SpreadableManure,
        EpurationSludge,
        Compost,
        /// <summary>Tank-mix adjuvant; its id is not in the first commit, the number is chosen here.</summary>
        Admixture = 33,
        ActualImputation = 34,
        FertiliserAmendment = 35,
        LivestockManure = 36,
        MiscellanousMineralFertilizer1 = 37,
        MiscellanousMineralFertilizer2 = 38,
        MiscellanousMineralFertilizer3 = 39,
        OrgAmendmentAndFertilizer = 40,
        OrganicAmendment = 41,
        OtherOrgAmendment = 42,
        PotentiallyPolluting_For_MaterialsDeclaration = 43,
        WATER = 44,
        Water = WATER,
        FERTILIZER_MINERAL = 45,
        FERTILIZER_INORGANIC_WATER_SOLUBLE = 46,
        FERTILIZER_NITROGEN_INORGANIC = 47,
        FERTILIZER_ORGANIC_NITROGEN_INORGANIC_WATER_SOLUBLE = 48,
        FERTILIZER_ORGANIC_WATER_SOLUBLE = 49,
        FERTILIZER_ORGANIC_WATER_INSOLUBLE = 50,
        FERTILIZER_ORGANIC_NITROGEN = 51,
        FERTILIZER_ORGANIC_COMPOUNDS = 52,
        /// <summary>Fuel (the farm-labour load totals its consumption); its id is not in the first commit, the number is chosen here.</summary>
        Fuel = 53,
        // The kinds the fertilizing engine names: the soil (converted doses) and the mineral kinds its intake doses
        // read from the data set.
        Soil = 54,
        Nitrogenous = 55,
        Potash = 56,
        Magnesian = 57,
        Calcic = 58,
        Sodic = 59,
        // The mineral kinds the ferti diagnosis loads count as mineral fertilizers (every other kind is organic).
        LiquidMineralFertilizer = 60,
        DryMineralFertilizer = 61,
        SolidMineralCompostedFertilizer = 62,
        LiquidMineralPlantProtectionProduct = 63,
        DryMineralPlantProtectionProduct = 64,
        // The kinds the fertilizing, supply and effluent services name; their ids are not in the first commit, the numbers are chosen here (Mineral is the mineral fertilizer kind, OtherSupply the other supplies' generic kind).
        Mineral = MineralFertilizer,
        MineralNitrogen = FERTILIZER_NITROGEN_INORGANIC,
        OtherSupply = Generic,
        AdvancedWorkOrganicFertilizer = 65,
        Digestate = 66,
        EffluentArgo = 67,
        EffluentArgoNoPC = 68,
        HarvestSeed = 69,
        NationalSupply = 70,
        OrganicCommercial = 71,
        /// <summary>The nitrogen kind the fertilizer rule checks the coefficient of.</summary>
        Nitrogen = Nitrogenous,
        // The organic kinds the fertilizing helper counts as organic supplies; numbers chosen.
        PrimaryOrganicSupply = 72,
        SecondaryOrganicSupply = 73,
        OrganicNSupply = 74,
        // The other fuel kinds a PC-format supply kind is current for (with Fuel); numbers chosen.
        FuelSpecificity = 75,
        MobileFuel = 76,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Commercial = 77,
        Common = 78,
        Fuel1 = 79,
        Fuel2 = 80
    }
}
