using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Migration;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// What an import, export, migration or mobile exchange run reports to its wizard's last step: whether it was
    /// canceled or failed as a whole, the files it wrote, the counts of each concept, and the task logs its report
    /// is printed from.
    /// </summary>
    public class LogVisualInfos
    {
        /// <summary>True when the user canceled the run.</summary>
        public bool IsCanceled { get; set; }

        /// <summary>True when the run failed as a whole (no concept count stands then).</summary>
        public bool HasGeneralError { get; set; }

        /// <summary>The number of files the run wrote.</summary>
        public int GeneratedFileCount { get; set; }

        /// <summary>The counts of each concept handled, in the order they were handled.</summary>
        public Dictionary<Concept, IEData> DataInfos { get; set; } = new Dictionary<Concept, IEData>();

        /// <summary>The ids of the task logs of the run, the report is printed from.</summary>
        public List<Guid> TaskPVId { get; set; } = new List<Guid>();

        /// <summary>True when the run's report may be shown.</summary>
        public bool CanDisplayReport { get; set; }

        /// <summary>How a customer migration ended.</summary>
        public CustomerMigrationState MigrationStateInfos { get; set; }
    }
}
