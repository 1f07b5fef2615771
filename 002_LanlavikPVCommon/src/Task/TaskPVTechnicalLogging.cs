/*
 * One technical log entry of a task run, tied to its task log through TaskLogId, with a kind, a
 * state, error text, an optional end time and an optional volume.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A technical log of a task run.</summary>
    public class TaskPVTechnicalLogging
    {
        public Guid Id { get; set; }

        public Guid TaskLogId { get; set; }

        public TaskPVTechnicalLogKind TechnicalLogKind { get; set; }

        public TaskPVTechnicalLogState TechnicalLogState { get; set; }

        public string TechnicalError { get; set; }

        public DateTime? DateEnd { get; set; }

        public int? Volume { get; set; }
    }
}
