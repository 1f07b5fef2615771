using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>An export made (PV.ExportHistory): when, of which kind, for which harvest year and third, and the farms it covered (PV.ExportHistory_Farm).</summary>
    public class ExportHistory
    {
        public Guid Id { get; set; }

        public DateTime? Date { get; set; }

        public ExportKind ExportKindId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid ThirdId { get; set; }

        public HashSet<Guid> FarmIds { get; set; } = new HashSet<Guid>();
    }
}
