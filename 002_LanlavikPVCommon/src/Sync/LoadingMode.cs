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
        Simple
    }
}
