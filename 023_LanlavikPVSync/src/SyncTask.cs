using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Sync
{
    /// <summary>A synchronisation task: the kind of data it carries and the versions synchronised so far.</summary>
    public class SyncTask
    {
        public Guid Id { get; set; }

        public DataKinds DataKind { get; set; }

        public List<SyncVersions> LastSyncVersions { get; set; } = new List<SyncVersions>();
    }
}
