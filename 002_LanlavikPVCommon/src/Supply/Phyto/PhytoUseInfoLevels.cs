namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Levels of a phyto use save: the uses of a phyto saved by its referential sync (<see cref="PhytoInfoLevels.SyncPhytoReto"/>)
    /// are saved as a sync, the level the phyto use DAL checks (<see cref="BusinessFilter.FilterInfoLevels.Sync"/>).</summary>
    [System.Flags]
    public enum PhytoUseInfoLevels : long
    {
        None = 0,
        SyncPhytoUse = (long)BusinessFilter.FilterInfoLevels.Sync
    }
}
