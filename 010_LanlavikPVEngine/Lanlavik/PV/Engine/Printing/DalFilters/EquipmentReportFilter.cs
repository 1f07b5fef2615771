using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for an equipment report: equipment ids and concept, the selected farms under an
    /// optional parent farm, an optional harvest year, PerioKindId with optional start and end
    /// dates, and PageBreak.
    /// </summary>
    public class EquipmentReportFilter : PrintingFilterBase
    {
        public DateTime? EndingDate { get; set; }

        public Lanlavik.PV.Common.Concept EquipmentConcept { get; set; }

        public List<Guid> EquipmentIds { get; set; }

        public Guid? HarvestYearId { get; set; }

        public int PageBreak { get; set; }

        public Guid? ParentFarmId { get; set; }

        public int PerioKindId { get; set; }

        public List<Guid> SelectedFarmIds { get; set; }

        public DateTime? StartingDate { get; set; }

    }
}
