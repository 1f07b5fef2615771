namespace Lanlavik.PV.Common.Sync
{
    /// <summary>How a version range is synchronised: the changes since the version, or the whole table again.</summary>
    public enum SyncLoadingMode
    {
        Incremental = 0,
        TableReloading = 1
    }
}
