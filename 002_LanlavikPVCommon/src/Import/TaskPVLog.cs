using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A log of a PV task run.</summary>
    public class TaskPVLog
    {
        public Guid Id { get; set; }

        public DateTime DateLog { get; set; }

        public bool HasError { get; set; }
    }
}
