namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// How a synchronisation writes what it receives: the plot adder recomputes the added plots' results for a
    /// creation-only sync, and computes their surfaces for the creation, add-only and edit modes.
    /// </summary>
    public enum SyncTypes
    {
        Normal,
        CreateOnly,
        AddOnly,
        EditMode,
    }
}
