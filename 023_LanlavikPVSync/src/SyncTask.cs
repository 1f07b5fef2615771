using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>A synchronisation task: the kind of data it carries and the versions synchronised so far.</summary>
    public class SyncTask
    {
        public Guid Id { get; set; }

        /// <summary>The concept the task synchronises.</summary>
        public SyncConcept Concept { get; set; }

        public SyncTaskExecutionOptions ExecutionOptions { get; set; }

        public DataKinds DataKind { get; set; }

        public List<SyncVersions> LastSyncVersions { get; set; } = new List<SyncVersions>();
    }
}
