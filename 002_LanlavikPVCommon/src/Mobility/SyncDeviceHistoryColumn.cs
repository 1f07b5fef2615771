namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Columns of the device synchronisation history (PV.SyncDeviceHistory) written by name.</summary>
    public enum SyncDeviceHistoryColumn
    {
        Download = 0,
        PCFormatMobile,
        PCFormatServer,
        Source,
        Destination
    }
}
