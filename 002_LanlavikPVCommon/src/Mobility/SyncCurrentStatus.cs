namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// States of a device synchronisation (PV.SyncDeviceHistory.CurrentStatusId) set once its queued task has ended, past
    /// the states of a task run (<see cref="TaskPVTechnicalLogState"/>) and of the smartphone services
    /// (<see cref="SmartSync.SyncStateHistoryResources"/>) the same column holds.
    /// </summary>
    public enum SyncCurrentStatus
    {
        /// <summary>The synchronisation's data were handed back (the number past the column's others).</summary>
        Reversed = 7
    }
}
