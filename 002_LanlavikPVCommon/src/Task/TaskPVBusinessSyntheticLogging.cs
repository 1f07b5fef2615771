using System;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// A business entry of a task log in the synthetic format, with the state of what it reports.
    /// </summary>
    public class TaskPVBusinessSyntheticLogging
    {
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public Guid TaskLogId { get; set; }

        public int InfoLevel { get; set; }

        public TaskPVTechnicalLogState State { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
