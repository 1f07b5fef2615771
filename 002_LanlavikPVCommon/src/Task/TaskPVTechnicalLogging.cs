using System;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// A technical entry of a task log (error code, volume handled, end date).
    /// </summary>
    public class TaskPVTechnicalLogging
    {
        public Guid Id { get; set; }

        public Guid TaskLogId { get; set; }

        public string TechnicalError { get; set; }

        public TaskPVTechnicalLogKind TechnicalLogKind { get; set; }

        public int Volume { get; set; }

        public DateTime DateEnd { get; set; }
    }
}
