namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// The step of a synchronization a query runs for; None outside a synchronization.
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
        Add = Insert,
        Added = Insert,
        Updated = Update
    }
}
