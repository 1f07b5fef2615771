using System;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>The levels of information a filter loads.</summary>
    [Flags]
    public enum FilterInfoLevels : long
    {
        None = 0,
        Sync = 1,
        All = Sync,
        FullLoading = 2,
        Ids = 4,
        IdsAndPKValues = 8,
        FilterInfoIds = 16,
        WithLastEntityId = 32,
        AtCreationForView = 64,
        LoadForSync = 128,
        Log = 1L << 8,
        DetailLevel1 = 1L << 9,
        Simple = 1L << 10,
        Label = 1L << 11,
        ForSyncLoad = 1L << 12,
        CompleteInfo = 1L << 13,
        Rights = 1L << 14,
        Synchronization = 1L << 15,
        MinimalInfKeyAndDesc = 1L << 16,
        InformationLevel3 = 1L << 17,
        BasicInfos = 1L << 18,
        DICO_DATA_SYNC = 1L << 19,
        Complete = 1L << 20,
        WITHOUT_VERSION = 1L << 21,
        SyncPC = 1L << 22,
        InfoSynchros = 1L << 23,
        SimpleFields = 1L << 24,
        Difference = 1L << 25,
        NoManagementDates = 1L << 26,
        NoModificationDate = 1L << 27,
        Level2 = 1L << 28,
        SyncRequest = 1L << 29,
        RightWithAssociations = 1L << 30,
        AttributeNameOnly = 1L << 31,
        Description = 1L << 32,
        NoCollections = 1L << 33,
        Orphan = 1L << 34,
        ForEntity = 1L << 35,
        ForLinkedEntity = 1L << 36,
        /// <summary>Loads what a synchronisation captures (the TFI rows changed since the last one).</summary>
        CaptureSync = 1L << 37,
        IdsOnly = 1L << 38,
        SupplyDescriptionSeed = 1L << 39,
        SyncLoad = 1L << 40,
        AndroidFarm = 1L << 41,
        ManagingReturnedEntities = 1L << 42,
        NoInfo = 1L << 43,
        Internal = 1L << 44,
        /// <summary>Loads the actions of plots.</summary>
        PlotActions = 1L << 45,
        // Levels the printing settings' sync loads test (one bit each, past the last).
        Client = 1L << 46,
        ForSyncConceptEntities = 1L << 47,
        IdDomain = 1L << 48,
        LoadCompleteSettingsCollectionForSyncZip = 1L << 49,
        LocalAgroRegulationSettings = 1L << 50,
        PrintingEconomicMargin = 1L << 51,
        RiskExposurePrintingSettings = 1L << 52,
        ServiceModel = 1L << 53,
        SynchronizationEntries = 1L << 54,
        BaseData = 1L << 55,
        Sync_Detailed = 1L << 56,
        LocalId = 1L << 57,
        Data = 1L << 58,
        Synchro = Synchronization,
        Equipment = 1L << 59,
        DataBaseSettingsOnly = 1L << 60,
        /// <summary>The synchronisation information of an entity (Mileos: what was last sent, and when).</summary>
        SynchronizationInformation = 1L << 61,
        // Levels the import's recognitions ask of the referential loads; no loader tests them apart, so each is
        // the block that carries its data: the base data of a shared or referential item, the complete crop.
        Shared = BaseData,
        Referential = BaseData,
        RelationFamillyAspect = CompleteInfo,
        // Levels the list DALs (operations, growth stages, treatment kinds) test for their synchronisation load: other
        // names of the sync blocks. A delete that only reports its violations loads no block.
        MinLevel = Sync,
        Synchronisation = Synchronization,
        Violation = None,
        // The variety sync rule loads the simple fields with the basic properties; the farming practices are deleted
        // only by a synchronisation.
        BasicProperties = Simple,
        DeleteOnly = Synchronization,
        // The target kinds of the referential: their base data.
        IsReferential = BaseData,
        // The settings synchronisation (SyncSettingsService) loads every kind of settings with one filter whose level
        // it sets as LevelClientSettings; each settings DAL reads that level under a name of its own: all are the
        // synchronisation block.
        LevelClientSettings = Synchronization,
        FullFilter = Synchronization,
        SyncOnly = Synchronization,
        DeviceSyncFilter = Synchronization,
        ForDeviceSynchro = Synchronization,
        IncrementalSynchro = Synchronization,
        LevelDomain = Synchronization,
        FarmFilterSettings = Synchronization,
        GetInfoFromAllLevels = Synchronization,
        DomainLevel = Synchronization,
        FullServerList = Synchronization,
        OtherSupplyFilterSettings = Synchronization,
        DateAdditionFilterLevel = Synchronization,
        Pagination = Synchronization,
        ByContextId = Synchronization,
        Descending = Synchronization,
        SynchroBaseOnly = Synchronization,
        SYNC_DETECT_ADD = Synchronization,
        /// <summary>The advice sync load: the advice DAL pages a sync load (== Sync) by its threshold.</summary>
        AdviceDetailInfoLevel = Sync,
        /// <summary>The action sync load: the synchronisation sets DenormalizedData, the action DALs test WithGuidance
        /// and FilterHeaderOnly as the sign of it.</summary>
        DenormalizedData = Synchronization,
        WithGuidance = Synchronization,
        FilterHeaderOnly = Synchronization,
        /// <summary>The input action service's saves: no block of their own (not a synchronisation).</summary>
        RuleCheckedStatus = None,
        /// <summary>An action update that reads and deletes nothing beside the database rows (no guidances): the block
        /// of DataBaseSettingsOnly.</summary>
        OnlyUseDatabase = DataBaseSettingsOnly,
        /// <summary>An action update that writes no traceability (modification stamps): the block of NoManagementDates.</summary>
        RemoveTraceabilityLog = NoManagementDates,
        /// <summary>The whole data, read block by block from the stored threshold, saving the last id read: the block of WithLastEntityId.</summary>
        KeepAllData = WithLastEntityId,
        /// <summary>The harvest movements with all their characteristic values, hidden ones too: the block of DetailLevel1.</summary>
        CharacteristicValueDetail = DetailLevel1,
        // Each map and printing synchronisation service sets its filter's level under one name and the DAL it loads
        // through tests it under another, as the sign of a synchronisation load: each pair is one value. Most are the
        // synchronisation block; the DALs that test Sync, BaseData or None get theirs.
        SyncNew = Synchronization,
        Level3 = Synchronization,
        ConfigSheetWithoutNameableFilter = Synchronization,
        ObjectBusinessKindAspectCollection = Synchronization,
        OnlyForSS_SSPV = Synchronization,
        ParameterEntity = Synchronization,
        StructureCreationDate = Synchronization,
        OneLevel = Synchronization,
        SyncFromSOTAndNotify = Synchronization,
        WithSyncFilter = Synchronization,
        SyncLevel = Synchronization,
        IncludeChildren = Synchronization,
        MapElement = Synchronization,
        MapFilter = Synchronization,
        ForSynchronization = Synchronization,
        NoFilterInfo = Synchronization,
        GeneralFilterInfoLevel = Synchronization,
        SynchronizationMode = Synchronization,
        Minimum = Synchronization,
        SyncAll = Synchronization,
        Node = Synchronization,
        SyncFilter = Synchronization,
        PocketWindowsSync = Synchronization,
        objects_datas = Synchronization,
        GrassingKindAspect = Synchronization,
        SyncProviderSender = Synchronization,
        ChangesOnly = Synchronization,
        SynchroPatches = Sync,
        Dependancies = Sync,
        SyncFilterInfo = Sync,
        OnlyForSynchronizationAspect = Sync,
        SyncApp = Sync,
        DomainData = Sync,
        Detail = BaseData,
        // Levels the non-synchronising callers of those DALs pass (any block but the synchronisation ones).
        HeaderDetail = Complete,
        Level4 = Complete,
        // The smartphone and console merges load whole actions to compare them (their SIEX waste management data, their
        // production facts): no synchronisation block.
        WasteManagementInfo = Complete,
        ProdFacts = Complete,
        Basic = Simple,
        /// <summary>The sheets of the administrator's data (a map configuration loaded whatever the rights).</summary>
        DataAdm = Internal,
        // The fertilizing, supply, economic and Wanaka loads: each sync service sets the level its DAL checks (CheckSyncNullParameter) under another name, so those names are the synchronisation block; the effluent stock sync and the ferti plot loader's action load share the complete block (Standard, MaxDetail); Normal is none. Full is Sync, the level that the document visibility and used-concept sync DALs test.
        AllFilterInfos = Synchronization,
        BusinessViolationsRule = Synchronization,
        ConnectionsOnly = Synchronization,
        Light = Synchronization,
        CurrentCampaignHarvestAndDomainData = Synchronization,
        DescriptiveData = Synchronization,
        EntityInfo = Synchronization,
        FertiPlotDescriptionFilterOnly = Synchronization,
        FilterTable = Synchronization,
        HarvestYear = Synchronization,
        IncludeDeleted = Synchronization,
        InfoLevel2 = Synchronization,
        InfoSynchro = Synchronization,
        OperationPrice = Synchronization,
        Required = Synchronization,
        SyncAllData = Synchronization,
        SyncEntityLight = Synchronization,
        SyncFull = Synchronization,
        SyncSession = Synchronization,
        Messages = Synchronization,
        SynchronizationConsolidated = Synchronization,
        Tenant = Synchronization,
        Translate = Synchronization,
        WithSyncInfo = Synchronization,
        Lightweight = Synchronization,
        OnlyId = Synchronization,
        OtherFilter = FilterInfoIds,
        MaxDetail = Complete,
        /// <summary>Every block of the entity: the PC-format syncs load their crops and growth stages so.</summary>
        FullInfo = Complete,
        Standard = Complete,
        Full = Sync,
        Normal = None,
        /// <summary>The ferti plot loader pages (TOP n) the load the ferti plot sync asks for (Required): the synchronisation block.</summary>
        BasicSync = Synchronization,
        /// <summary>The ferti history's load of its fertilizers by id, no synchronisation (the fertilizer DAL tests LoadForSync only): no block.</summary>
        FarmPrioritizedByGroupId = None,
        /// <summary>The map configuration's categories with the sheets the user may see (rights applied).</summary>
        AboutMapCategory = None,
        CityInfo = CompleteInfo,
        // The action status synchronisation: its service sets LightLevel2, its DAL tests ActionSupports.
        ActionSupports = Synchronization,
        LightLevel2 = Synchronization,
        /// <summary>The harvest movements of actions without their characteristic values.</summary>
        Summary = 1L << 62,
        // The import's levels. The import DAL compares an IEFilter's level whole (==, !=), so each of these stands on a bit
        // no other import level shares: Computed loads the imports with their computed rights only, Storage saves the
        // parameters alone, MonitoringAutomatique is the scheduled runs' monitoring, KnownVariables keeps every configured
        // variable, ImportData saves the associations of an import's data, EntitiesWithoutPeriod takes entities with no
        // harvest year. The levels it hands to the list and action DALs are their full loads and saves.
        Computed = Summary,
        Storage = DataBaseSettingsOnly,
        MonitoringAutomatique = SynchronizationInformation,
        KnownVariables = Data,
        ImportData = BaseData,
        EntitiesWithoutPeriod = LocalId,
        Id = Ids,
        Specification = Complete,
        AddOrModify = Complete,
        Remove = Complete,
        Plots = Complete,
        FarmGroupRight = Rights,
        SyncInfo = Synchronization,
        // The third, equipment and guidance loads: each sync service sets its filter's level under one name and its DAL
        // tests another (company labors: All; equipments and equipment kinds: Log; guidances: Synchro; reference lines:
        // Synchronization; reference points: Level4): each DAL name is the value its sync service sets. Equipment
        // maintenances and farm benefits take a threshold only in a synchronisation. The guidance deletes of the
        // input services (Sheet), the maintenances an invalidater reloads (Supplies) and the actions the Karnott and
        // WelmeTo exchanges add are no synchronisation: blocks the sync tests do not read.
        SynchronizationData = Sync,
        SynchronisationInfo = Log,
        Excalibur = Log,
        ForSynchronisation = Synchronization,
        FilterWorkplacesSessionSecurity = Synchronization,
        SynchronizeLevel = Level4,
        BellatroSoft = Synchronization,
        Threshold = Synchronization,
        Sheet = Simple,
        Supplies = Complete,
        UnitPackaging = Complete,
        AllActionExternalContent = Complete,
        // The farm synchronisation sets SyncFilter: its loads (AgroSmartPower), deletes (LIAI_REPEID_PERS) and adds (Update)
        // test it. A farm update
        // merging the farmers and leaving the benefits (FORCE_THIRD_UPDATE_WITH_MERGE) takes the last bit.
        AgroSmartPower = SyncFilter,
        LIAI_REPEID_PERS = SyncFilter,
        Update = SyncFilter,
        FORCE_THIRD_UPDATE_WITH_MERGE = 1L << 63,
        // The plot synchronisation sets _3_Technical, which the plot update tests as Sync, and deletes its linked data
        // under _11_LinkedData, which the plot delete tests as OnlyId (the plots' map objects kept); the main-plot update
        // and the OAD phyto validations' sync load test ContextChange and Production: the synchronisation block. A plot
        // generation adding back its actions (Actions, Dependencies) is no synchronisation: blocks the sync tests do not read.
        _3_Technical = Sync,
        _11_LinkedData = OnlyId,
        ContextChange = Synchronization,
        Production = Synchronization,
        Actions = PlotActions,
        Dependencies = Complete,
        /// <summary>The farms the PC-format settings sync loads (a synchronisation load of the farm DAL).</summary>
        ActiveNoHidden = SyncFilter,
        // The islet and cadastral plot syncs set LandUnits and Leaf; their DALs test NoMapInfo (an islet delete that
        // keeps the shapes, synced apart) and Synchronization. The input services' loads and deletes (Right,
        // DefaultFilter, Needs) are no synchronisation: blocks the sync tests do not read.
        NoMapInfo = Synchronization,
        LandUnits = Synchronization,
        Leaf = Synchronization,
        Right = Rights,
        DefaultFilter = Complete,
        Needs = Complete,
        // The import's adds (Cache) and its load of a farm's external thirds by id (ExcludeFarmGroupIds) are no
        // synchronisation either.
        Cache = Complete,
        ExcludeFarmGroupIds = Complete,
        /// <summary>A botanical species loaded whole, its supply kind with it (the seed lookup's new seed).</summary>
        LoadSupplyKind = Complete,
        // The external third screens' loads (no synchronisation, the only level their DAL tests): the delete manager's
        // check of the thirds still used (their identity), and the input module's whole load.
        Identity = Ids,
        PV_ALL = Complete,
        // The farm groups' merge loads the fertilizers and other supplies of the groups merged whole (no
        // synchronisation).
        Fertilizer = Complete,
        OtherSupply = Complete,
        /// <summary>The load tests' name of the seed filter's level: its default filter settings.</summary>
        FilterSettings = DefaultFilter
    }
}
