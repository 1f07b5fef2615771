using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for a farm labor report, shaped like EquipmentReportFilter but with labor ids and
    /// concept and PeriodKindId spelled in full, plus a current action and current month, both
    /// optional, beside the farms, harvest year, dates and PageBreak.
    /// </summary>
    public class FarmLaborReportFilter : PrintingFilterBase
    {
        public Guid? CurrentActionId { get; set; }

        public DateTime? CurrentMonth { get; set; }

        public DateTime? EndingDate { get; set; }

        public Lanlavik.PV.Common.Concept FarmLaborConcept { get; set; }

        public List<Guid> FarmLaborIds { get; set; }

        public Guid? HarvestYearId { get; set; }

        public int PageBreak { get; set; }

        public Guid? ParentFarmId { get; set; }

        public int PeriodKindId { get; set; }

        public List<Guid> SelectedFarmIds { get; set; }

        public DateTime? StartingDate { get; set; }

    }
}
