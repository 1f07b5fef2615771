/*
 * Names the blocks of plot data that a caller asks a loader to fill, or that a warning concerns,
 * as bits of a 64-bit value that callers combine with |. Loaders test a request with HasFlag or &,
 * so each block answers to one bit and every alias shares that bit. The L* members and All are
 * ready-made unions. Bits 0 to 48 are in use, and bits 4 and 32 belong to no name.
 */
using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Blocks of plot data to load (or that a warning is about), combined as flags.
    /// How it holds its names: a <c>long</c> flags enum. The callers use some 190 names, more than 64 bits, so each
    /// block of data the loaders test (<c>HasFlag</c>, <c>&amp;</c>) has a bit of its own, and every other name is
    /// an alias of the block that carries its data (asking for it loads that whole block); the L* levels and
    /// <see cref="All"/> are unions of blocks. None and Nothing are 0.
    /// </summary>
    [Flags]
    public enum PlotInfoLevels : long
    {
        /// <summary>
        /// HasFlag(None) returns true for every value, so None has to be tested with == and not
        /// HasFlag. A request of 0 sets no bit and matches no block under &amp;.
        /// </summary>
        None = 0,
        Nothing = None,

        // Description of the plot: ids, names, kind, dates, statutes.
        PlotDescription = 1L << 0,
        /// <summary>
        /// An alias has the same number as its block, so Enum.ToString or a debugger shows one of
        /// the names for value 1, not necessarily the one the caller wrote. Compare values, never
        /// names.
        /// </summary>
        Description = PlotDescription,
        Main = PlotDescription,
        MainInfo = PlotDescription,
        InputPlotMainInfo = PlotDescription,
        Base = PlotDescription,
        PlotsBase = PlotDescription,
        BasicInformations = PlotDescription,
        Essentials = PlotDescription,
        GeneralInformation = PlotDescription,
        PlotIdentification = PlotDescription,
        PlotId = PlotDescription,
        IdAndLabel = PlotDescription,
        NameOnly = PlotDescription,
        DisplayName = PlotDescription,
        IdPlotKind = PlotDescription,
        PlotKindTranslationDescription = PlotDescription,
        GenericPlot = PlotDescription,
        LightPlot = PlotDescription,
        HandlerName = PlotDescription,
        FarmIdAndName = PlotDescription,
        PlotResume = PlotDescription,
        SumUp = PlotDescription,
        DetailContent = PlotDescription,
        Attribute = PlotDescription,
        Options = PlotDescription,
        PlotParameters = PlotDescription,
        Closing = PlotDescription,
        Cloning = PlotDescription,
        PlotChange = PlotDescription,
        OpeningDate = PlotDescription,
        OwnershipDate = PlotDescription,
        LandStatute = PlotDescription,
        OperationalStatus = PlotDescription,
        OwnershipStatute = PlotDescription,
        PlotExtensionData = PlotDescription,
        PlotWithOutPublicExtension = PlotDescription,
        CurrencyDependency = PlotDescription,
        StaticDependency = PlotDescription,
        AveragePlotLevel = PlotDescription,
        LandUnit = PlotDescription,

        // Environment of the plot (soil, slope, sensitive areas, spreading kinds...).
        Environment = 1L << 1,
        Soil = Environment,
        ParkFeatures = Environment,
        Fouling = Environment,
        CatchVentilation = Environment,
        Borders = Environment,

        // Crops of the plot.
        PlotCrop = 1L << 2,
        PlotCrops = PlotCrop,
        /// <summary>The smartphone merge's name of the crop of a looked-up plot.</summary>
        CropPlot = PlotCrop,
        Crop = PlotCrop,
        CultCrop = PlotCrop,
        Cult = PlotCrop,
        Culture = PlotCrop,
        CropLocation = PlotCrop,
        FertiCrop = PlotCrop,
        GeoCrops = PlotCrop,
        Plant = PlotCrop,

        /// <summary>
        /// FertiDescription takes bit 3 (value 8). Bit 4 (value 16) belongs to no name, and
        /// PlotInfo, declared next, is an alias of bit 0 rather than a new bit.
        /// </summary>
        FertiDescription = 1L << 3,
        WithFertiDescription = FertiDescription,
        IsFertiPlotReady = FertiDescription,

        // The plot loader reads the description, surfaces and crop columns under this name.
        PlotInfo = PlotDescription,
        /// <summary>
        /// Info and Warning take bits 5 and 6 (values 32 and 64). Alert and Alerts are the same bit
        /// as Warning.
        /// </summary>
        Info = 1L << 5,
        Warning = 1L << 6,
        Alert = Warning,
        Alerts = Warning,

        CropInfo = 1L << 7,
        CropInfos = CropInfo,
        PlotCropInfo = CropInfo,
        PlotCropInformations = CropInfo,

        CropCycle = 1L << 8,
        AssociatedCropsCycle = CropCycle,

        Results = 1L << 9,
        Synthesis = Results,
        Recommendations = Results,
        PlotNitrogenResult = Results,

        Per = 1L << 10,
        PER = Per,
        PlotPER = Per,

        PacInfo = 1L << 11,
        PlotPAC = PacInfo,
        Pac = PacInfo,
        PAC = PacInfo,
        PACs = PacInfo,

        Action = 1L << 12,
        Actions = Action,
        ActionAnimation = Action,
        ActionCharacteristics = Action,
        ActionDefinitionCharacteristics = Action,

        YieldHistory = 1L << 13,
        CropYieldHistory = YieldHistory,
        Yield = YieldHistory,

        TracabilityClose = 1L << 14,
        TracabilityClosed = TracabilityClose,

        PlotMileos = 1L << 15,
        Mileos = PlotMileos,
        PlotFertiMileos = PlotMileos,

        CuadernoInfo = 1L << 16,
        Cuaderno = CuadernoInfo,
        CuadernoPlot = CuadernoInfo,

        TracabilityValidation = 1L << 17,
        TracabilityValidationPlot = TracabilityValidation,

        PlotCharacteristics = 1L << 18,
        CharacteristicsTraceChecked = PlotCharacteristics,
        DataCharacteristics = PlotCharacteristics,
        MaterialCharacteristics = PlotCharacteristics,

        CadastralPlots = 1L << 19,
        PlotCadastralPlots = CadastralPlots,
        PlotCadastralPlot = CadastralPlots,

        ParameterizationAnalyzes = 1L << 20,
        Quality = 1L << 21,

        PlotRotation = 1L << 22,
        Rotation = PlotRotation,
        CropRotation = PlotRotation,

        PlotActionInfos = 1L << 23,

        // Map objects (geometry) of the plot.
        MapObjects = 1L << 24,
        MapObject = MapObjects,
        MapObjectId = MapObjects,
        MapObjectInfo = MapObjects,
        MapInformations = MapObjects,
        MapEngine = MapObjects,
        GetCartographicInfo = MapObjects,
        Geometry = MapObjects,
        Polygon = MapObjects,
        Silhouette = MapObjects,
        SpatialBoundaryOnly = MapObjects,
        ReferenceSystemGrid = MapObjects,
        Geodetic = MapObjects,
        ConfidenceArea = MapObjects,

        IsSecondaryRefersMain = 1L << 25,

        History = 1L << 26,
        PlotHistory = History,
        HistoryDecision = History,
        HistoryDecisionDatationStates = History,

        GrapeVariety = 1L << 27,
        Varieties = GrapeVariety,
        PlantedGrape = GrapeVariety,
        PlantedGrapes = GrapeVariety,
        MainPlantedGrape = GrapeVariety,
        LoadPlantedGrapes = GrapeVariety,

        DocumentaryTrailMgtData = 1L << 28,

        CroppingHistory = 1L << 29,
        CroppingSummary = CroppingHistory,

        CadastralSurveyResult = 1L << 30,
        /// <summary>
        /// Every shift uses the long literal 1L. With an int 1, a shift of 31 would give a negative
        /// int, and a shift of 32 or more wraps, so 1 &lt;&lt; 33 would equal 1 &lt;&lt; 1 and
        /// collide with Environment.
        /// </summary>
        ActuallyDeclared = 1L << 31,

        /// <summary>
        /// PlotSurface has no bit of its own: Surface, Area and the other names here equal
        /// PlotDescription (1). HasFlag(Area) is therefore true for any request that includes the
        /// description, and asking for a surface loads the whole description block.
        /// </summary>
        PlotSurface = PlotDescription,
        Surface = PlotSurface,
        PlotSurfaces = PlotSurface,
        PlotMainSurface = PlotSurface,
        GeometricSurfaces = PlotSurface,
        Area = PlotSurface,

        /// <summary>
        /// Bit 32 (value 4294967296) belongs to no name, and PlotSpecification starts again at bit
        /// 33.
        /// </summary>
        PlotSpecification = 1L << 33,
        FertiSpec = PlotSpecification,

        CalculatedInputQuantities = 1L << 34,

        Location = 1L << 35,
        Locations = Location,
        LocationPlot = Location,
        GeolocationPoint = Location,
        onlyLocalizationInformation = Location,

        Sowing = 1L << 36,

        Sampling = 1L << 37,
        PlotPtAnalysis = Sampling,

        Loan = 1L << 38,

        CalculatedRelocatableDates = 1L << 39,
        CropDates = CalculatedRelocatableDates,

        AttachedObject = 1L << 40,

        FarmGroups = 1L << 41,
        /// <summary>
        /// This member sets two bits, 41 and 24. HasFlag(MapObjectInfoSheetFarmGroup) is true only
        /// when both FarmGroups and MapObjects are set, so FarmGroups alone fails it.
        /// </summary>
        MapObjectInfoSheetFarmGroup = FarmGroups | MapObjects,

        Znt = 1L << 42,
        PlotZNTSpreadingSurface = Znt,

        Spe = 1L << 43,
        PlotSPESpreadingSurface = Spe,

        ProductionFactor = 1L << 44,
        Additional = ProductionFactor,

        Fertilizing = 1L << 45,
        Fertilizations = Fertilizing,
        PlannedFertilizing = Fertilizing,
        NitrogenFertiVar = Fertilizing,

        Harvest = 1L << 46,
        HarvestDestinationAndUser = Harvest,

        Support = 1L << 47,
        Contrats = Support,
        Organic = Support,
        ProtectedOriginDenomination = Support,
        PunytCredit = Support,

        TAV = 1L << 48,

        // Unions of blocks.
        Location_PAC_Description_Needs_MapObject = Location | PacInfo | PlotDescription | MapObjects,
        /// <summary>
        /// PlotSurface adds nothing to these unions because it equals PlotDescription. L2_InLite is
        /// 1 | 4 = 5, and L1_InMap is 5 | 16777216 = 16777221.
        /// </summary>
        L1_InMap = PlotDescription | PlotCrop | PlotSurface | MapObjects,
        L2_InLite = PlotDescription | PlotCrop | PlotSurface,
        /// <summary>
        /// L5_InFertiAuto sets bits 0, 1, 2, 3 and 8, that is 1 + 2 + 4 + 8 + 256 = 271.
        /// </summary>
        L5_InFertiAuto = PlotDescription | PlotCrop | PlotSurface | Environment | FertiDescription | CropCycle,
        /// <summary>
        /// All is 2^49 − 1 = 562949953421311, which covers bits 0 to 48 and so includes the unnamed
        /// bits 4 and 32. The OR of every named block is smaller than All, and HasFlag(All) on that
        /// OR returns false.
        /// </summary>
        All = (1L << 49) - 1,
        AllWithoutShift = All,
        LoadContextAll = All,
        L6_InCache = All,
    }
}
