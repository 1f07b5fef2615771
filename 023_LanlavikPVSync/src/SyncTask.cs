using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>A synchronisation task: the kind of data it carries, the way it carries them, the contracts of the sync
    /// services that read and write them on the client and on the server, and the versions synchronised so far.</summary>
    public class SyncTask
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>The rank of the task in its synchronisation (the tasks run in that order).</summary>
        public int Order { get; set; }

        /// <summary>The concept the task synchronises.</summary>
        public SyncConcept Concept { get; set; }

        public SyncDirection Direction { get; set; }

        /// <summary>The full name of the client's sync service contract (an <see cref="ISyncServiceBase"/>), and its assembly.</summary>
        public string ClientContract { get; set; }

        public string ClientContractAssembly { get; set; }

        /// <summary>The full name of the server's sync service contract (an <see cref="ISyncServiceBase"/>), and its assembly.</summary>
        public string ServerContract { get; set; }

        public string ServerContractAssembly { get; set; }

        public SyncTaskExecutionOptions ExecutionOptions { get; set; }

        public DataKinds DataKind { get; set; }

        public List<SyncVersions> LastSyncVersions { get; set; } = new List<SyncVersions>();
    }
}
