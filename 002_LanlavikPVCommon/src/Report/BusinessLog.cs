using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Report
{
    /// <summary>
    /// A block of the business report of an import: its lines, indented by depth when ManageIndent.
    /// </summary>
    public class BusinessLog
    {
        /// <summary>The task log the block was read from.</summary>
        public Guid TaskPVLogId { get; set; }

        public List<BusinessLine> Lines { get; set; } = new List<BusinessLine>();

        public bool ManageIndent { get; set; }

        /// <summary>The kind of the task the log tells of (the synchronisation history sets the download or upload one).</summary>
        public TaskPVKind TaskPVKind { get; set; }
    }
}
