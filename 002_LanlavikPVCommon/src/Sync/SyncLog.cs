using System;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The log of one synchronisation: who and where from, when, and how it ended (message and stack trace of a failure).</summary>
    public class SyncLog
    {
        public Guid SyncId { get; set; }

        public Guid ContextId { get; set; }

        public Guid ThirdId { get; set; }

        /// <summary>The machine that ran the synchronisation.</summary>
        public string HostName { get; set; }

        public SyncLogKind SyncLogKind { get; set; }

        public DateTime StartingDate { get; set; }

        public DateTime? FinishingDate { get; set; }

        /// <summary>How the synchronisation ended (a SyncTaskResultKind name or the failure's message).</summary>
        public string Message { get; set; }

        public string StackTrace { get; set; }
    }
}
