namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// Named change tracking contexts of the server's own treatments: the changes they make are tagged
    /// with the name, and the synchronisations leave them out of the changes they send.
    /// </summary>
    public enum SyncChangeTrackingContext
    {
        ActionAdvice = 0
    }
}
