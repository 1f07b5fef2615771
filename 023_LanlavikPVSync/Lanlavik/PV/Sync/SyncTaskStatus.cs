namespace Lanlavik.PV.Sync
{
    /// <summary>How a synchronisation task ended: done, failed, or done with conflicts that were treated (numbers
    /// chosen: the first commit names the statuses only).</summary>
    public enum SyncTaskStatus
    {
        Performed = 0,
        Failed = 1,
        TreatedConflict = 2
    }
}
