using System.Collections.Generic;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The state of a synchronisation in progress: the concept synchronised and the version ranges to read.</summary>
    public class SyncContext
    {
        public SyncConcept SyncConcept { get; set; }

        public HashSet<SyncVersion> LastVersions { get; set; }
    }
}
