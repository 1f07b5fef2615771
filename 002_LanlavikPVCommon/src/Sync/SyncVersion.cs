using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>A version range to synchronise and the farm groups it applies to (null: the data common to all farm groups).</summary>
    public class SyncVersion
    {
        public long Version { get; set; }

        public long EndVersion { get; set; }

        public List<Guid?> FarmGroupIds { get; set; }
    }
}
