namespace Lanlavik.PV.Common.Sync
{
    /// <summary>Why a synchronisation task was not queued: not declined, already in the queue, or too many queued already.</summary>
    public enum SyncTaskDecline
    {
        None = 0,
        /// <summary>The same task is already in the queue.</summary>
        Conflicting = 1,
        /// <summary>The queue holds as many of these tasks as allowed.</summary>
        Limited = 2,
        // The names the device synchronisation gives the same answers.
        NoDecline = None,
        DuplicateSyncLogTask = Conflicting,
        TooMuchSyncLogTask = Limited
    }
}
