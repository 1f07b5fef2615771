using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>What a scheduled export task exports, read from its task variables: harvest year, farms, plots, subscription code, action status and last export time.</summary>
    public class ExportTaskEntityParameters
    {
        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public string SubcriptionCode { get; set; }

        public int ActionStatuse { get; set; }

        public DateTime? LastExportTimestamp { get; set; }
    }
}
