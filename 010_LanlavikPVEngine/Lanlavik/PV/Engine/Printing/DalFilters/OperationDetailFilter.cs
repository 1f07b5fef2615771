using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for operation details of one required farm: action and operation ids, selected
    /// plots and supports, an optional harvest year, a period kind with optional dates, and int
    /// kinds for amounts and supply costs.
    /// </summary>
    public class OperationDetailFilter : PrintingFilterBase
    {
        public List<Guid> ActionIds { get; set; }

        public int AmountKindId { get; set; }

        public DateTime? EndingDate { get; set; }

        public Guid FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public List<Guid> OperationIds { get; set; }

        public int PeriodKindId { get; set; }

        public List<Guid> SelectedPlotIds { get; set; }

        public List<Guid> SelectedSupportIds { get; set; }

        public DateTime? StartingDate { get; set; }

        public int SupplyCostKindId { get; set; }

    }
}
