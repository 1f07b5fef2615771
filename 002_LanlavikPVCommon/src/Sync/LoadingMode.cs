namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// How a synchronization loads: only the changes since the last versions, or all elements; Simple loads
    /// without the synchronisation's change tracking (for the loads a synchronisation makes for itself).
    /// </summary>
    public enum LoadingMode
    {
        Changes,
        AllElements,
        Simple,
        ForceSupplyRef = 3,
        All = 4,
        Standard = 5,
        Synchronization = 6,
        IgnoreSomeFilters = 7,
        Normal = 8,
        AspectLessLoading = 9,
        Default = 10,
        Server = 11,
        Client = 12,
        NoAutomaticFilter = 13,
        Automatic = 14,
        GetAllEntityAspectProperty = 15,
        NormalMode = 16,
        Metadatas = 17,
        LOAD_LINKED_ENTITIES_MODE = 18,
        NORMAL = 19,
        LoadRequested = 20,
        LoadOptimized = 21,
        Sync = 22,
        Load = 23,
        Central = 24,
        Local = 25,
        FarmGroup = 26,
        UpdateData = 27,
        ReferentialData = 28,
        NewOnly = 29,
        NormalSyncMode = 30,
        ReferencedEntityId = 31,
        OneShot = 32,

        // The names the map synchronisations give the two modes: following the change tracking (the added, updated or
        // deleted rows since the last sync, read from the last entity sent), or all the elements (a first loading).
        Added = Changes,
        Deleted = Changes,
        LastEntitySent = Changes,
        FromOrigin = Changes,
        Initialisation = AllElements,
        // The modes the fertilizing and supply services set around a load by ids outside the changes of the synchronisation (all elements), and the other modes they name (numbers chosen).
        Universal = AllElements,
        Full = AllElements,
        /// <summary>A synchronisation that loads all elements (the ferti plot load reads its threshold-bound pages otherwise).</summary>
        FullSync = AllElements,
        Light = AllElements,
        LoadConflictedData = AllElements,
        ViolatedRules = AllElements,
        OnlyLoad = AllElements,
        WithReference = AllElements,
        ByPrimaryKey = AllElements,
        CrossCallLoad = 33,
        SyncCenter = 34,
        ByLine = 35,
        BySchema = 36,
        ByCritera = 37,
        FullMetadata = 38,
        Mobilty = 39,
        Undefined = 40,
        None = 41,
        Ids = 42,
        AllEntities = 43,
        FromInternalSync = 44,
        FromExternalSync = 45,
        Merge = 46,
        Synchro = 47,
        DataLoading = 48,
        SyncFoundationToPowerVision = 49,
        PowerVision = 50,
        /// <summary>A load pushed back from the PC to a device (the farm labour teams sent to the mobile); number chosen.</summary>
        Backward = 51,
        // The cadastral plot sync loads the plots it updates at the logical level (every owner and farmer linked: all the
        // elements), then puts back the physical level (the changes); the PC-format settings sync loads its farms fully.
        Logical = AllElements,
        Physical = Changes,
        FullLoading = AllElements,
        // The names the soil analysis synchronisation and DAL give the modes: a load by the listed ids inside a
        // synchronisation (as the sync rules' simple mode), and back to the change-tracking load.
        PartialSync = Simple,
        UsingClause = Simple,
        Sql = Changes,
        // The modes the action services set around their loads inside a synchronisation: a local load by ids (as the
        // sync rules' simple mode), a first full device synchronisation, and the loads reusing the sync context's ids
        // (Minimal, KeepContext: numbers chosen).
        UI = Simple,
        Temp = Simple,
        OnlyOldData = Simple,
        FirstTime = AllElements,
        Minimal = 52,
        KeepContext = 53,
        // The modes the smartphone and console merges set around a load of the stored rows by ids, outside the changes
        // of the synchronisation (all elements).
        OnlyUpdateData = AllElements,
        NoSync = AllElements
    }
}
