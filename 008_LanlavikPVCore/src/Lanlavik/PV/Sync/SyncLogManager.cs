using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// The log of the last synchronisation a <see cref="SyncManager"/> ran: a detail line for each task that failed (the
    /// task, the failure's messages and, for an exception, its stack trace).
    /// </summary>
    public class SyncLogManager
    {
        private readonly List<SyncLogMessage> _lastSyncLogDetails = new List<SyncLogMessage>();

        /// <summary>Whether the last synchronisation logged a failure.</summary>
        public bool HasErrorSyncLog
        {
            get { return _lastSyncLogDetails.Count > 0; }
        }

        /// <summary>The detail lines of the last synchronisation's log.</summary>
        public IEnumerable<SyncLogMessage> GetLastSyncLogDetailReport()
        {
            return _lastSyncLogDetails;
        }

        /// <summary>A synchronisation starts: the log of the previous one is dropped.</summary>
        internal void Start()
        {
            _lastSyncLogDetails.Clear();
        }

        /// <summary>Logs the failure of a step (a task's name or concept).</summary>
        internal void AddError(string title, string message, string stackTrace)
        {
            _lastSyncLogDetails.Add(new SyncLogMessage { Title = title, Message = message, StackTrace = stackTrace });
        }
    }
}
