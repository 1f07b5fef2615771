using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Carries the same members as HarvestDalFilter except that DeliveryThirdId is optional here:
    /// harvest and harvest plot ids, int action statuses, IsCustomerObligatory and a period kind
    /// with dates.
    /// </summary>
    public class HarvestPlotsFilter : PrintingFilterBase
    {
        public List<int> ActionStatusIds { get; set; }

        public Guid? DeliveryThirdId { get; set; }

        public DateTime? EndingDate { get; set; }

        public Guid HarvestId { get; set; }

        public List<Guid> HarvestIds { get; set; }

        public List<Guid> HarvestPlotIds { get; set; }

        public bool IsCustomerObligatory { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }

    }
}
