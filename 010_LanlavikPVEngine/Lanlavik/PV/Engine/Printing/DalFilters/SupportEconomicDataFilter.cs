using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>Filter of the loader of the economic data of supports (plots): the supports, how supplies are costed and harvests priced, and the end of the period.</summary>
    public class SupportEconomicDataFilter
    {
        public List<Guid> SupportIds { get; set; }

        public int SupplyCostKindId { get; set; }

        public short? HarvestPriceKindId { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
