using System;

namespace Lanlavik.PV.Sync
{
    /// <summary>The last versions synchronised by a task, on the client and on the server, for a farm group (null: the common data).</summary>
    public class SyncVersions
    {
        public Guid? FarmGroupId { get; set; }

        public long LastClientSyncVersion { get; set; }

        public long EndClientSyncVersion { get; set; }

        public long LastServerSyncVersion { get; set; }

        public long EndServerSyncVersion { get; set; }
    }
}
