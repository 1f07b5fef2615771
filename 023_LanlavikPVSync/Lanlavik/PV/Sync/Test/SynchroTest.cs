using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync.Test
{
    /// <summary>A synchronisation as the synchronisation test screen runs it: the synchronisation, its tasks in their
    /// order, the parameters sent with it (a device's folder file), where its server is, and the logs of its last run.</summary>
    public class SynchroTest
    {
        public Guid Id { get; set; }

        public Synchronization Synchro { get; set; }

        public List<SyncTask> Tasks { get; set; }

        public string Parameters { get; set; }

        public IList<string> BusinessLogs { get; set; }

        public IList<string> ErrorLogs { get; set; }

        public IList<string> WarningLogs { get; set; }

        public string ServerAddress { get; set; }

        public DeploymentKind DeploymentKind { get; set; }
    }
}
