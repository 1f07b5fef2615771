using System;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// What a PV task is run with (the parameters a task's manager receives): the task run and how it runs. The
    /// tasks' own parameters (a printing's) derive from it.
    /// </summary>
    public class TaskPVParameters
    {
        /// <summary>The id of the task run.</summary>
        public Guid TaskPVId { get; set; }

        /// <summary>How the task runs (synchronously, asynchronously, manually...).</summary>
        public Lanlavik.PV.Common.TaskPVExecutionMode TaskPVExecutionMode { get; set; }
    }
}
