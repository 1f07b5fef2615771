// Stand-in for the maker's framework enum Lanlavik.Data.Task.QueueTaskStatus: the state of a queued task; the data value is its code.
namespace Lanlavik.Data.Task
{
    public enum QueueTaskStatus
    {
        [EnumValueDescription("Undefined", "Undefined")]
        Undefined,
        [EnumValueDescription("Waiting", "Waiting")]
        Waiting,
        [EnumValueDescription("Running", "Running")]
        Running,
        [EnumValueDescription("Cancelling", "Cancelling")]
        Cancelling,
        [EnumValueDescription("InProgress", "InProgress")]
        InProgress,
        /// <summary>The task has run and waits for its next schedule (a finished run).</summary>
        [EnumValueDescription("Schedule", "Schedule")]
        Schedule,
        [EnumValueDescription("Cancelled", "Cancelled")]
        Cancelled,
        /// <summary>The task is queued and can be taken by the task manager.</summary>
        [EnumValueDescription("Ready", "Ready")]
        Ready,
        [EnumValueDescription("Failed", "Failed")]
        Failed,
        /// <summary>A stop of the running task was requested (the task stops at its next step).</summary>
        [EnumValueDescription("ResquestedStop", "ResquestedStop")]
        ResquestedStop,
        Error = 10,
        WaitingRun = 11,
        Working = 12,
        Finished = 13,
        /// <summary>Queued and not run yet (the task manager gives Waiting for such a task).</summary>
        [EnumValueDescription("Waiting", "Waiting")]
        NotStarted = Waiting,
        /// <summary>Run to its end.</summary>
        Completed = Finished
    }
}
