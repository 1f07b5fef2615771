namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// What the ids given to a deletion of device synchronisations are: synchronisation ids, folder (farm group) ids or
    /// third ids; All deletes every synchronisation of the current domain. The other names the callers use are these same
    /// modes (a session is a synchronisation, the entirety of a folder, a third).
    /// </summary>
    public enum SyncDeleteMode
    {
        All = 0,
        BySyncDeviceHistoryId = 1,
        ByMobilityFolderId = 2,
        ByThirdId = 3,
        RawData = 4,
        Global = All,
        Session = BySyncDeviceHistoryId,
        Entirety = ByMobilityFolderId,
        Third = ByThirdId
    }
}
