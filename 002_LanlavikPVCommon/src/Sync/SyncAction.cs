namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// The step of a synchronization a query runs for; None outside a synchronization.
    /// The code names the reading of added, updated and deleted entities in several ways: they are Create (Insert),
    /// Update and Delete.
    /// </summary>
    public enum SyncAction
    {
        None,
        Create,
        Update,
        Delete,
        Write,
        /// <summary>The change tracking service names the added step Insert where the sync queries read Create.</summary>
        Insert = Create,
        Inserting = 6,
        Updating,
        DeletingForView,

        /// <summary>Only the ids of the changed entities are read.</summary>
        IdsSync,

        Add = Create,
        Added = Create,
        AddInServer = Create,
        CreateRegister = Create,
        Updated = Update,
        UpdateInServer = Update,
        UpdateRegister = Update,
        Deleted = Delete,
        Remove = Delete,
        DeleteInServer = Delete,
        DeleteRegister = Delete,
        LoadAddedEntities = Create,
        LoadUpdatedEntities = Update,
        LoadDeletedEntities = Delete,
        InsertedEntities = 22,
        AddedElementsRetrieval = 23,
        UpdatedElementsRetrieval = 24,
        DeletedElementsRetrieval = 25,
        KeepAdded = 26,
        KeepUpdated = 27,
        KeepDeleted = 28,
        Adding = 29,
        Deleting = 30,
        DELETE_ELEMENTS = 31,
        NONE = 32,
        NoSynchronization = 33,
        Modify = 34,
        RECUPERATION_ENTREES = 35,
        RECUPERATION_MAJ = 36,
        RECUPERATION_ELEM_SUPP = 37,
        Download = 38,
        LoadAddedData = 39,
        LoadModifiedData = 40,
        AddUpdt = 41,
        LoadingReferentialData = 42,
        AddEntities = 43,
        UpdateEntities = 44,
        Undefined = 45,
        Full = 46,
        DownGet = 47,
        SyncDelete = 48,
        Reset = 49,
        AddData = 50,
        UpdateData = 51,
        DeleteData = 52,
        LoadActions = 53,
        SmartSync = 54,
        UpdatedEntities = 58,
        DeletedEntityIds = 59,
        AllDelete = 60,
        RetreiveNewId = Delete,
        DeleteSafe = Delete,
        Inserted = Create,
        SynchroSimpleDownload = 61,
        AskingDelete = 62,

        // The names the 007 settings DALs and their synchronisation give the two passes: the added entities (the
        // server's to the client) and the updated ones (the client's to the server).
        ADD = Create,
        AddedBaseOnly = Create,
        ServerToClient = Create,
        UPDATE = Update,
        Edit = Update,
        Patch = Update,
        ModifiedBaseOnly = Update,
        ClientToServer = Update
    }
}
