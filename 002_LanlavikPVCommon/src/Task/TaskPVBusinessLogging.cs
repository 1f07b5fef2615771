using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A business log line of a task run.</summary>
    public class TaskPVBusinessLogging
    {
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }

        public Guid TaskLogId { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }

        public int InfoLevel { get; set; }

        public TaskPVTechnicalLogState State { get; set; }
    }
}
