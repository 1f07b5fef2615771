using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// A synchronisation task duplicated from the referential domain into a new domain: the referential task, how it runs,
    /// and the last synchronised versions it starts from.
    /// </summary>
    public class SynchronizationInitializationInfo
    {
        public Guid ReferentialId { get; set; }

        public TaskPVExecutionMode ExecutionMode { get; set; }

        public List<SyncVersionsInitializationInfo> LastSyncVersions { get; set; }
    }
}
