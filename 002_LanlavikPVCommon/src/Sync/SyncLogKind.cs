namespace Lanlavik.PV.Common.Sync
{
    /// <summary>Where a logged synchronisation came from.</summary>
    public enum SyncLogKind
    {
        Undefined = 0,

        /// <summary>A device (smartphone) sending its folder.</summary>
        Peripheral = 1
    }
}
