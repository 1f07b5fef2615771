namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// The execution state of the organisms' synchronisation (PV.SyncExecutionInfo.SyncStateId): each block or unblock
    /// adds a row, the newest row gives the state. Numbers chosen.
    /// </summary>
    public enum SyncState
    {
        /// <summary>The synchronisation may run.</summary>
        Available = 1,

        /// <summary>The synchronisation is stopped after a technical error, until it is unblocked.</summary>
        BlockedDueToTechnicalError = 2
    }
}
