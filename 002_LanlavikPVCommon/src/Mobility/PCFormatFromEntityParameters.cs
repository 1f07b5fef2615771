namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// How entities are written into the PC format of a device synchronisation: under which node, for which
    /// device history, in which direction, with which status when IsSyncStatusNeeded.
    /// </summary>
    public class PCFormatFromEntityParameters
    {
        public DeviceSyncFilter DeviceSyncFilter { get; set; }

        public PCFormatNode PCFormatNode { get; set; }

        public EntityKind EntityKind { get; set; }

        public SyncMobilityDirection SyncDirection { get; set; }

        public SyncStatus SyncStatus { get; set; }

        public bool IsSyncStatusNeeded { get; set; }
    }
}
