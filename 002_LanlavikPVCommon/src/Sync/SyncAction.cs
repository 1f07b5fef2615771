namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// The step of a synchronization a query runs for; None outside a synchronization.
    /// The code names the reading of added, updated and deleted entities in several ways: they are Create,
    /// Update and Delete.
    /// </summary>
    public enum SyncAction
    {
        None,
        Create,
        Update,
        Delete,
        Write,
        Insert,
        Inserting,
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
        DeleteRegister = Delete
    }
}
