using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    /// <summary>Filter of the other credits and costs: their kinds, plots, thirds and a period.</summary>
    public class OtherCreditCostFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<Guid> OtherCreditCostKindIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> ThirdIds { get; set; }

        public OtherCreditCostPeriodKind PeriodKind { get; set; }

        public OtherCreditCostCategoryKind OtherCreditCostCategoryKind { get; set; }

        /// <summary>How many of the last other credits and costs are read, for the period LastOtherCreditCost.</summary>
        public int? LastOtherCreditCost { get; set; }

        public DateTime? StartingFilterDate { get; set; }

        public DateTime? EndingFilterDate { get; set; }

        public int ForNumberDays { get; set; }
    }
}
