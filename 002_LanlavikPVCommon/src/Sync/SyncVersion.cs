using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>A version range to synchronise and the farm groups it applies to (null: the data common to all farm groups).</summary>
    public class SyncVersion
    {
        private SyncLoadingMode? _syncLoadingMode;

        /// <summary>Identifies the version range, e.g. as the key of the filter queries given for it.</summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>Unless set, a range from version 0 reloads the whole table, any other one reads the changes.</summary>
        public SyncLoadingMode SyncLoadingMode
        {
            get { return _syncLoadingMode ?? (Version == 0 ? SyncLoadingMode.TableReloading : SyncLoadingMode.Incremental); }
            set { _syncLoadingMode = value; }
        }

        public long Version { get; set; }

        public long EndVersion { get; set; }

        public List<Guid?> FarmGroupIds { get; set; }

        /// <summary>The concept the range is of, where a range is one concept's (the versions a farm group lacks).</summary>
        public SyncConcept Concept { get; set; }
    }
}
