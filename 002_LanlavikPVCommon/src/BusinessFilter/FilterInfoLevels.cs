using System;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>The levels of information a filter loads.</summary>
    [Flags]
    public enum FilterInfoLevels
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
        Log = 256,
        DetailLevel1 = 512,
        Simple = 1024,
        Label = 2048,
        ForSyncLoad = 4096,
        CompleteInfo = 8192,
        Rights = 16384,
        Synchronization = 32768,
        MinimalInfKeyAndDesc = 65536,
        InformationLevel3 = 131072,
        BasicInfos = 262144,
        DICO_DATA_SYNC = 524288,
        Complete = 1048576,
        WITHOUT_VERSION = 2097152,
        SyncPC = 4194304,
        InfoSynchros = 8388608,
        SimpleFields = 16777216,
        Difference = 33554432,
        NoManagementDates = 67108864,
        NoModificationDate = 134217728,
        Level2 = 268435456,
        SyncRequest = 536870912,
        RightWithAssociations = 1073741824,
        AttributeNameOnly = 1073741825,
        Description = 1073741826,
        NoCollections = 1073741827,
        Orphan = 1073741828,
        ForEntity = 1073741829,
        ForLinkedEntity = 1073741830,
        IdsOnly = 1073741831,
        SupplyDescriptionSeed = 1073741832,
        SyncLoad = 1073741833,
        AndroidFarm = 1073741834,
        ManagingReturnedEntities = 1073741835,
        NoInfo = 1073741836,
        Internal = 1073741837
    }
}
