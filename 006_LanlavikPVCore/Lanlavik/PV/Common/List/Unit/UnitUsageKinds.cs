namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// What a unit is used for (PV.Unit.UnitUsageCode): the conversions of the units of one usage are read together.
    /// </summary>
    public enum UnitUsageKinds
    {
        None = 0,
        /// <summary>The units of the products (supplies, harvests), converted to their reference unit.</summary>
        ReferenceProductUnit = 1,
        ComponentData = 2,
        Phyto = 3,
        Field = 4,
        VolumeOrWeight = 5,
        Crop = 6,
        Ferti = 7,
        Suppliers = 8,
        PhytoNumerator = 9,
        Standard = 10,
        OptimisationUnit = 11,
        VolumeUnit = 12,
        OperationAndProduct = 13,
        // The usages the supply, fertilizing and economic DALs name; the numbers past Phyto are chosen here.
        Reference = ReferenceProductUnit,
        PhytoApplication = Phyto,
        PhytoUnitUseUsage = Phyto,
        Supply = 14,
        Supplies = Supply,
        Fertilizer = Ferti,
        FertiUnits = Fertilizer,
        FertilizerStock = 16,
        Denominator = 17,
        Surface = 18,
        Purchase = 19,
        EconomicKind = 20,
        EquipmentCostPrice = 21,
        PlotMaintenanceUnit = 22,
        All = 23,
        Commercial = 24,
        Consumption = 25,
        Operation = 26,
        /// <summary>The units of the fertilizing (the ferti plot load's conversions), as the ferti loaders name them.</summary>
        Fertilisation = Ferti,
        /// <summary>The units of the analyses and the planning, and those the short analysis area module offers
        /// (the irrigation-water and leaf analyses' default units): the analysis DALs test them as bits, so their
        /// numbers (chosen) are bits past the other codes.</summary>
        // The usages whose conversions the action DALs read: the quantities of the actions' supports, supplies and
        // weather, and the realised harvest yields (kg/ha); numbers chosen below the bits of the analysis usages.
        ActionSupport = 27,
        InterventionQuantity = 28,
        InterventionSupply = 29,
        InterventionWeather = 30,
        HarvestRealizedYieldKgHa = 31,
        question = ActionSupport,
        AnalysisOrPlanning = 32,
        UsableInShortAnalysisAreaModule = 64,
        // The plot services' usages: the yields of plots (their products' units) and the plots' own units (the fields').
        PlotPlantProduction = ReferenceProductUnit,
        UsedUnit = ReferenceProductUnit,
        Plot = Field,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Analysis = 65,
        AnalysisUnit = 66,
        Crops = 67,
        Dose = 68,
        FOR_SURFACE = 69,
        Harvest = 70,
        Manual = 71,
        MissionBook = 72,
        Other = 73,
        OtherSupply = 74,
        UnitWTGroup = 75,
        unitPercent = 76,
        Physical = 77,
        Products = 78,
        ProgramimmedCost = 79,
        WorkingUnit = 80,
        // The grouped plot input's names (008 src/Parcels): numbers past the last.
        Yield = 81,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Activity = 82,
        Analyis = 83,
        DataUnitKind = 84,
        Default = None,
        Fertilizing = Ferti,
        InputUnitKind = 85,
        IrrigationWaterAnalysis = 86,
        OperationTreatment = 87,
        Processed = 88,
        Technical = 89,
        General = 90,
        // The settings screens' names: the imperial units only, the units of the application data (the botanical
        // species'), the utilities' units (numbers chosen past the others).
        ImperialOnly = 91,
        ApplicationData = 92,
        Utility = 93,
        /// <summary>The units the plots use (the plot screen's surface and yield unit lookups).</summary>
        IsPlotUsed = 94,
        /// <summary>The units the numeric legends offer (number chosen past the others).</summary>
        Selectable = 95,
        /// <summary>The plot load tests' names: the units of the plants' production (the reference product's), and of the
        /// yields.</summary>
        Production = ReferenceProductUnit,
        YieldBased = Yield
    }
}
