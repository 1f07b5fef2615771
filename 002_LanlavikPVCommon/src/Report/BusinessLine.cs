using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Report
{
    /// <summary>
    /// A line of the business report: an image resource key, a text resource key and the lines under it.
    /// As read from a task log: its id, its parent line (none for a root) and its log, with the technical state of a synthetic line.
    /// </summary>
    public class BusinessLine
    {
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }

        public Guid TaskPVLogId { get; set; }

        public TaskPVTechnicalLogState TechnicalLogState { get; set; }

        public string Image { get; set; }

        public string Text { get; set; }

        public List<BusinessLine> Lines { get; set; }
    }
}
