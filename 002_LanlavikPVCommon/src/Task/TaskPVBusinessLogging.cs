using System;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// A business entry of a task log: a line of the log tree shown to the user.
    /// </summary>
    public class TaskPVBusinessLogging
    {
        public Guid Id { get; set; }

        /// <summary>The entry this one hangs under; Guid.Empty for a root entry.</summary>
        public Guid ParentId { get; set; }

        public Guid TaskLogId { get; set; }

        /// <summary>Level of the entry (an InfoLevelLog value).</summary>
        public int InfoLevel { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
