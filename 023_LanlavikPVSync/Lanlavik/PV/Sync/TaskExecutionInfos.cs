namespace Lanlavik.PV.Sync
{
    /// <summary>What the execution of a synchronisation task gave: how it ended (the synchronisation's report and
    /// the referential update read it per task).</summary>
    public class TaskExecutionInfos
    {
        /// <summary>How the task ended.</summary>
        public SyncTaskStatus Status { get; set; }
    }
}
