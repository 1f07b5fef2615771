namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// What became of an entity since the last synchronisation, as written in the Status of its PC-format node
    /// (no Status: no change). The code names each state in several ways; they are one value each.
    /// </summary>
    public enum SyncStatus
    {
        NoChange = 0,
        None = NoChange,

        Added = 1,
        Add = Added,
        New = Added,
        Insert = Added,
        Inserted = Added,
        ToAdd = Added,
        ToInsert = Added,
        TobeAdded = Added,
        Creation = Added,

        Updated = 2,
        Update = Updated,
        Modified = Updated,
        Edit = Updated,
        ToUpdate = Updated,
        TobeUpdated = Updated,

        Deleted = 3,
        Delete = Deleted,
        ToDelete = Deleted,
        TobeDeleted = Deleted,

        /// <summary>The device's new entity got its id from the server.</summary>
        NewServerID = 4,

        /// <summary>A newer version of the entity waits on the server.</summary>
        UpdateIsAvailable = 5
    }
}
