namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Business concept (kind of entity) a setting, a characteristic, an import or a trace belongs to; its name completes
    /// the resource keys of the import log titles.
    /// </summary>
    public enum Concept
    {
        None = 0,
        Plot = 1,
        ActionComputed = 2,
        // The numbers below are chosen here (the first commit names these concepts but gives no numbers).
        Farm = 3,
        Crop = 4,
        Harvest = 5,
        Equipment = 6,
        Eqi = Equipment,
        Operation = 7,
        OperationTechnical = 8,
        OperationCategory = 9,
        FarmLabor = 10,
        Tasks = 11,
        AnimalCategory = 14,
        Unit = 15,
        Phyto = 16,
        // The names the printing requests give the grouping of the farm-labour and equipment reports: each is the
        // concept whose columns the report groups by in the DAL (plot, operation, crop, per person or equipment).
        PLOT = OperationCategory,
        PLOTOPERATION = Tasks,
        CROP = Harvest,
        Synthese = FarmLabor,
        Employee = FarmLabor,
        MATERIEL = Operation,
        INTERVENTION = OperationTechnical,
        CropField = Crop,
        NONE = None,
        Action = 17,
        Supply = 18,
        Target = 19,
        Variety = 20,
        City = 21,
        JuridicalStatus = 22,
        ExternalThird = 23,
        PVLaboratory = 24,
        ImportFarmLabor = 25,
        Residue = 26,
        DestructionMode = 27,
        FarmingKind = 28,
        Default = 29,
        PlotMap = 30,
        FertiPlot = 31,
        Fertilizer = 32,
        BurryingDelay = 33,
        BurryingMode = 34,
        SoilAnalysis = 35,
        OtherSupply = 36,
        StiEquipment = 37,
        SupplyBatchNumber = 40,
        // The concepts of characteristics (PV.Variable.ConceptId): a characteristic of farms, of cultivated plots, of
        // spreading units (its input form gets a column for it) or of harvest movements (intakes); numbers chosen.
        FarmInput = Farm,
        CultivatedPlot = Plot,
        PlotInput = CultivatedPlot,
        Spreading = 38,
        SpreadingInput = Spreading,
        /// <summary>The concept the spreading units' characteristic values are kept under (PV.SpreadingUnit).</summary>
        SpreadingUnitDataCharacteristic = Spreading,
        /// <summary>The spreading unit screen's name of the concept its characteristics are loaded for.</summary>
        SpreadingUnit = Spreading,
        Intake = 39,
        // Concepts the map and printing services name; numbers chosen.
        /// <summary>The harvest year a scheduled printing prints.</summary>
        HarvestYear = 41,
        /// <summary>The legend variables of a sheet business kind (PV.LegendVariable.ConceptId).</summary>
        LegendBusinessKind = 42,
        /// <summary>The images of the plots drawn on the map (the image library).</summary>
        SIG_Plot = PlotMap,
        /// <summary>The images of the islets drawn on the map.</summary>
        SIG_Islet = 43,
        /// <summary>The images of the soil analyses drawn on the map.</summary>
        SIG_SoilAnalysis = 44,

        /// <summary>The farm rules' name of the farms' characteristics (the concept the farm characteristics are kept under).</summary>
        FarmWorker = Farm,
        /// <summary>The islet sheet's concept (the ALRARIX islet updater loads it): the islets drawn on the map.</summary>
        Islet = SIG_Islet,
        /// <summary>The images of the plots a cadastral plot copy makes: the plots drawn on the map.</summary>
        SP = SIG_Plot,

        // The import/export concepts (PV.IE_Concept.ConceptId, the association keys' concepts, the sheets the imports
        // draw on); the upper-case names are those the association savers give the concepts above. Numbers chosen.
        UNIT = Unit,
        OPERATION = Operation,
        SUPPLY = Supply,
        TARGET = Target,
        RESIDUE = Residue,
        DESTRUCTIONMODE = DestructionMode,
        FARMINGKIND = FarmingKind,
        JURIDICALSTATUS = JuridicalStatus,
        EXTERNALTHIRD = ExternalThird,
        ANIMALCATEGORY = AnimalCategory,
        Laboratory = PVLaboratory,
        LABORATORY = PVLaboratory,
        FarmLaborKind = 45,
        FARMLABORKIND = FarmLaborKind,
        SUPPLIER = 46,
        Partner = 47,
        Third = 48,
        ThirdFarm = 49,
        Contact = 50,
        ImportFarmGroup = 51,
        Ilot = Islet,
        Lot = 53,
        CadastralPlot = 54,
        Field = 55,
        BusinessSite = 56,
        PvPlot = 57,
        EnvironmentPlot = 58,
        PvMainPlot = 59,
        PurchaseOrder = 60,
        SaleOrder = 61,
        SupplyOrder = 62,
        SupplyInvoice = 63,
        DelivreTitreRestaurent = 64,
        Sheet = 65,
        SecondarySheet = 66,
        AccessAlrarix = 67,
        AccessPlor = 68,
        ExclusionCausesSheet = 69,
        IslandMap = 70,
        ParcellaryMap = 71,
        MapCadastralPlotSheet = 72,
        MapPlotSheet = 73,
        MapSoilAnalysisSheet = 74,
        SheetSNA = 75,
        SheetZDH = 76,

        // The names the export gives the concepts it exports (the farms, their equipment, the phyto and seed supplies);
        // Seed's number is chosen.
        Exploitation = Farm,
        ExploiteMachine = Equipment,
        Phytosanitary = Phyto,
        Seed = 77,

        // The concepts the action services read ids and switched ids of; numbers chosen.
        Guidance = 78,
        ActionGuidance = 79,
        Advice = 80,
        ActionSupply = 81,
        StockBatchNumber = 82,

        /// <summary>The organisms synchronised with the AgroServer task (the concept id of its server sync version); number chosen.</summary>
        Organism = 83,
        // The searches of the map module (by polygon, by point, by place) and no search; the numbers are chosen.
        Nothing = None,
        Polygon = 84,
        Point = 85,
        Localize = 86,

        // The parcels services' concepts: the plot zones' characteristics, the combined and the farmer's virtual plots,
        // the planted grapes' sheet, the image libraries of the production locations and of the containers; numbers
        // chosen. The parcel plan is the plot map sheet.
        PlotZone = 87,
        PlotCombined = 88,
        PlotFarmerVirtual = 89,
        PlantationSheet = 90,
        CompanyProductionLocation = 91,
        PVContainer = 92,
        PlanParcellaire = MapPlotSheet,
        ActionInput = 93,
        ActionPlot = 94,
        BotanicalSpeciesCharacteristic = 95,
        CadastreParcel = 96,
        CategorieAnimalSansAssociation = 97,
        Census = 98,
        CibleAValider = 99,
        Cooperative = 100,
        CostPrice = 101,
        ESPECE = 102,
        Elmid = 103,
        EmployeeType = 104,
        EntreeMainOeuvre = 105,
        EspeceAValider = 106,
        Export = 107,
        FormeJuridique = 108,
        FournitureAValider = 109,
        HarvestMovement = 110,
        IEArea = 111,
        IEObject = 112,
        IEPlot = 113,
        IEPointDepthAnalysis = 114,
        IntervEntry = 115,
        InventoryContactMap = 116,
        Invoice = 117,
        IsletConcept = 118,
        LabResult = 119,
        Map = 120,
        MapFromCacheForSheetPlan = 121,
        ModeDestruction = 122,
        Noone = 123,
        OperationAValider = 124,
        OtherVector = 125,
        PPhyto = 126,
        Parcel = 127,
        Parcel_With_Packages = 128,
        PlotConcept = 129,
        PlotInputTillage = 130,
        PostInventoryContactMap = 131,
        Product = 132,
        ProductionUnit = 133,
        Ressource = 134,
        Sector = 135,
        SectorDetailPosition = 136,
        SectorPosition = 137,
        StatsProject = 138,
        Supplier = 139,
        Unite = 140,
        Weather = 141,
        // The soil characteristics a plot's characteristics are loaded for (008 PlotView): the next number.
        SoilCharacteristic = 142,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Characteristic = 143,
        CropProductionDocument = 144,
        CropZone = 145,
        InvoiceDocument = 146,
        Machinery = 147,
        NationalBurryingDelay = 148,
        PlotDivision = 149,
        ProductDestination = 150,
        TreatmentManagement = 151,
        // The characteristic screens' concepts whose characteristics are delivered with the product (lectionary, item, referential plot kind: numbers chosen past the others); Unknown is None
        LECTIONARY = 152,
        ITEM = 153,
        TYPE_PARCELLAIRE_REFERENTIEL = 154,
        Unknown = None,
        Campaign = 155,
        // The concepts of what is selected on the map (PVModule.GetSelectedConcept): map objects with no entity behind
        // them, then the secondary objects listed; numbers chosen past the others.
        MapObject = 157,
        SecondaryObject = 156,
        /// <summary>The islets' identification images (the islet screen loads them as the islet map's images).</summary>
        Identification = SIG_Islet,
        /// <summary>The spreading unit input form's name of the concept its characteristic columns are made for.</summary>
        SpreadingUnitCharacteristic = SpreadingUnitDataCharacteristic,
        // The searches the map tool bar's search button opens (find a plot, search by application, search by attribute
        // information); numbers chosen past the others.
        FindPlot = 158,
        SearchApplication = 159,
        SearchAttributeInformation = 160,
        /// <summary>The images of the map's point aspects (the image library opens on them and the map's); the next number.</summary>
        Aspect = 161,
        /// <summary>The farm screen's name of the farms' characteristics (their description): the farm.</summary>
        FarmDescription = Farm,
        /// <summary>The EDI export test's concept: the processes of the plots exported (number past the last).</summary>
        Process = 162
    }
}
