/*
 * Gathers the criteria of a plot history print: one required plot id, an optional farm and harvest
 * year, lists of harvest years, islets, OFAG and PAC crops, and a trace-exclusion flag.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class PlotHistoryFilter : PrintingFilterBase
    {
        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public List<Guid> HarvestYearIds { get; set; }

        public bool IsTraceExcluded { get; set; }

        public List<Guid> IsletIds { get; set; }

        public List<Guid> OFAGCropIds { get; set; }

        public List<Guid> PACCropIds { get; set; }

        public Guid PlotId { get; set; }

    }
}
