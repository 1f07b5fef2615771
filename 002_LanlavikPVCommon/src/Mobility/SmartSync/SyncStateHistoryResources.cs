namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>
    /// States of a device synchronisation (PV.SyncDeviceHistory.CurrentStatusId) set by the smartphone services, past the
    /// states of a task run (<see cref="TaskPVTechnicalLogState"/>) the same column holds.
    /// </summary>
    public enum SyncStateHistoryResources
    {
        /// <summary>The device has received the JSON of the synchronisation.</summary>
        JsonTransferSuccess = 6
    }
}
