using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>Filter of the actions on the plots a print selects: the plots, the statuses, and the period (kind 1: between
    /// the starting and ending dates; otherwise the harvest year).</summary>
    public class ActionsByPlotPrintingFilter : PrintingFilterBase
    {
        public bool DisplayCost { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        public int PeriodKindId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<int> ActionStatuses { get; set; }
    }
}
