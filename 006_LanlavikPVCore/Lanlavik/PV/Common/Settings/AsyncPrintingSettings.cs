using System;
using System.Collections.Generic;
using Lanlavik.Data.Task;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The scheduled printing of a document category (PV.AsyncPrintingSettings): its scheduled task, when it last succeeded, and the concepts it prints for.</summary>
    public class AsyncPrintingSettings
    {
        public Guid Id { get; set; }

        public Guid DocumentCategoryId { get; set; }

        public DateTime LastSucceededExecution { get; set; }

        public ScheduledTaskSetting ScheduledTaskSetting { get; set; }

        public List<AsyncPrintingSettingsConcept> Concepts { get; set; }

        /// <summary>Hour the scheduled printing starts (1:00 when no task is scheduled).</summary>
        public DateTime LaunchTime { get; set; }

        public Lanlavik.PV.Common.Printing.Document.DocumentCollection Documents { get; set; }
    }
}
