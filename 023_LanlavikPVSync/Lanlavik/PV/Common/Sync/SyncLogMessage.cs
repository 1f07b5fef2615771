namespace Lanlavik.PV.Common.Sync
{
    /// <summary>A line of the detail of a synchronisation's log: what failed (a task), the message and the stack trace
    /// of the failure.</summary>
    public class SyncLogMessage
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string StackTrace { get; set; }
    }
}
