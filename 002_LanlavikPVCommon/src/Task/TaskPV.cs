using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A PV task: what it does and when it runs.</summary>
    public class TaskPV
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public TaskPVKind Kind { get; set; }

        public int Order { get; set; }

        public TaskPVExecutionMode ExecutionMode { get; set; }

        public int IsAvailable { get; set; }

        public bool IsSchedulable { get; set; }

        public Guid TaskPVSettingId { get; set; }

        public string LaunchingParameters { get; set; }

        /// <summary>The instance right of the task (PV.TaskPV.InstanceRightId), removed with it.</summary>
        public Guid? InstanceRightId { get; set; }

        /// <summary>How the task is run.</summary>
        public Lanlavik.PV.Common.TaskPVExecutionKind ExecutionKind { get; set; }
    }
}
