namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// How a synchronization loads: only the changes since the last versions, or all elements.
    /// </summary>
    public enum LoadingMode
    {
        Changes,
        AllElements
    }
}
