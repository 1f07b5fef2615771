/*
 * Describes which support operation costs a print loads: action and support id lists, an optional
 * harvest year and date range, and integer period and supply cost kinds that are zero when unset.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class SupportOperationKindCostFilter : PrintingFilterBase
    {
        public List<Guid> ActionIds { get; set; }

        public DateTime? EndingDate { get; set; }

        public Guid? HarvestYearId { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }

        public int SupplyCostKindId { get; set; }

        public List<Guid> SupportIds { get; set; }

    }
}
