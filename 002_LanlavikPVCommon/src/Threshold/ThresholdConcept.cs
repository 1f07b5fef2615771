namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>
    /// Concepts a threshold (maximum count) is set for; the number is the concept id the thresholds
    /// store (ThresholdParameters.ThresholdConceptId). A member carrying a ThresholdAttribute names
    /// the entity type it applies to.
    /// </summary>
    public enum ThresholdConcept
    {
        Unknown = 0,
        /// <summary>No threshold: the device sync loads these entities in one go.</summary>
        None = Unknown,
        Undefined = Unknown,
        Plot = 1,
        Islet = 2,
        Phyto = 3,
        SpreadingUnit = 4,
        SyncEntity = 5,
        MaxRendering = 6,
        FarmPoligonMap = 7,
        TechnicalRight = 8,
        AnimalCategory = 9,
        BurryingDelaySynchro = 10,
        BurryingMode = 11,
        City = 12,
        Motivation = 13,
        Target = 14,
        FarmLaborTeam = 15,
        LastSync = 17,
        BotanicalVarietySQLVersion = 18,
        CropSynchronizationMax = 19,
        TagValueForGrowthStageSync = 20,
        Load_ZDH = 21,
        /// <summary>How many items a synchronisation sends at once (Mileos sends its plots in batches of it).</summary>
        SynchronizationSendingCounter = 22,
        Operation = 47,
        Concept1 = 48,
        /// <summary>The characteristics read at once by a synchronisation; number chosen.</summary>
        Characteristic = 23,

        // The names the map services give the concepts whose thresholds they read.
        Sync = SyncEntity,
        SyncLabel45 = SyncEntity,
        SpreadingUnitBook = SpreadingUnit,
        SpreadingPlotsAmount = Plot,
        /// <summary>Most exclusion causes drawn on the map at once.</summary>
        MapPVEditMaxNumberOfExclusionCauseForDisplay = MaxRendering,
        /// <summary>Exclusion zones loaded at once by a synchronisation; number chosen.</summary>
        ExclusionZonesLoadingPerPackage = 50,
        /// <summary>Most legend variables of a sheet business kind; number chosen.</summary>
        LegendBusinessKind = 51,
        /// <summary>Most cities a city lookup returns; number chosen.</summary>
        CityLookup_MaxResults = 52,
        // The thresholds of the fertilizing, supply and economic loads; numbers chosen.
        ASYNCHRONOUS_DELETED_PHYTO = 24,
        AddedUpdatedSyncRecordSimple = 25,
        AlgoOn1000000 = 26,
        AverageLivestock = 27,
        Cropping = 28,
        Default = 29,
        EffluentStock = 30,
        FertiDefaultValuesLoadQuantity = 31,
        FertilizerDataSet = 32,
        FertilizerSupply = 33,
        FertilizingCalculLimitPlotsNumber = 34,
        GeneralThreshold = 35,
        HarvestAndActiveSubstances = 36,
        MaxNumberOfLinesInExtract = 37,
        NombreMaximumDeTiersLiesParEcran = 38,
        NumberOfOtherSupply = 39,
        OADValidating_Load = 40,
        OtherCreditCost = 41,
        PhytoUse_List = 42,
        Seed = 43,
        Stocks = 44,
        SupplyEntryStock = 45,
        SupplyQuantityLoaded = 46,
        /// <summary>How many supply batch numbers a synchronisation sends at once; number chosen.</summary>
        KnockOutLimit = 49,
        Equipment = 77,
        Equipments = 78,
        Guidance = 79,
        /// <summary>How many device synchronisations may wait in the task queue at once; number chosen.</summary>
        Synchronisation = 80,
        ReferenceLine = 53,
        ReferencePoint = 54,
        SyncOrder = 55,
        SearchSalariedFarmer = 56,
        ExternalThird = 57,
        FarmLabor = 58,
        LookupSize = 59,
        MaxLookupFarm = 60,
        LoadCompanyOrFarmUser = 61,
        /// <summary>How many free guidances and equipments a PC-format synchronisation reads at once; numbers chosen.</summary>
        FreeGuidance = 62,
        EquipmentSyncPCFormat = 63,

        /// <summary>How many farms a load returns before it warns of too many; number chosen.</summary>
        SizeForAttachedObjectList = 64,

        /// <summary>How many farms a company may hold; number chosen.</summary>
        FarmByCompanyCount = 65,

        /// <summary>How many ferti plots the ferti plot load reads at once in a synchronisation; number chosen.</summary>
        FertiPlot = 66,
        /// <summary>How many harvests a synchronisation reads at once; number chosen.</summary>
        HarvestThresholdConcept = 67,
        /// <summary>How many cadastral plots a load reads at once (the cadastral plot DAL names it PlotKind); number chosen.</summary>
        PlotKind = 68,
        /// <summary>The most plots the plot lookup loads (Plot).</summary>
        IlotSansParcellaire = Plot,
        General = GeneralThreshold,

        /// <summary>How many advices a synchronisation, and the advice list of the farms, read at once; numbers chosen.</summary>
        HealthRecordSynchronisation = 69,
        AdvicesFarmListDisplay = 70,
        Advice = 71,
        /// <summary>How many soil analyses a load reads at once; number chosen.</summary>
        SoilAnalysis = 72,

        // The names the PC-format supply inventory and invoice syncs give: the supply entries (stock), and no threshold.
        SupplyEntry = SupplyEntryStock,
        Unknow = Unknown,
        /// <summary>How many actions a paginated load reads at once; number chosen.</summary>
        Action = 73,
        /// <summary>How many planted grapes a load reads at once; number chosen.</summary>
        PlantedGrape = 74,
        /// <summary>The most imports, and the most exports, loaded at once (the import DAL's thresholds); numbers chosen.</summary>
        ImportNbMax = 75,
        ExportList = 76,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        CountAndSumStock = 81,
        InputActiveSubstanceLookup = 82,
        LookupSupplyMaximumValue = 83,
        PhytoCompositionsFromNationalPhytosCreationNumberPerRound = 84,
        PhytoInput = 85,
        DataSync = 86,
        PV = 87,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        CityPV = 89,
        ExclusionCause = 90,
        Farm = 91,
        Fertilizer = 92,
        IrrigationWaterAnalysis = 93,
        LeafAnalysis = 94,
        OtherSupply = 95,
        SecondaryObject = 88,
        /// <summary>The actions of the plots (the plot screen's loading of them: the number past the others).</summary>
        ActionPlot = 96,
        /// <summary>The concept the assistance screen changes with no licence or domain value shown (the number past the
        /// others).</summary>
        SD = 97
    }
}
