using System.Collections.Generic;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>What the making of a sync tracking table gave: the rows it holds and the ids of the packages cut from them (package 0 always among them).</summary>
    public class SyncTrackingTableResult
    {
        public int Rows { get; set; }

        public HashSet<int> PackageIds { get; set; }
    }
}
