using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The PV synchronisation manager: the level of information a DAL is asked for when a synchronisation loads
    /// its entities.</summary>
    public static class SyncPVManagerService
    {
        public const FilterInfoLevels SyncInfoLevel = FilterInfoLevels.Sync;
    }
}
