/*
 * Criteria for active substances: explicit substance ids, an optional supply or national supply,
 * and IsLocked held as a nullable int rather than a bool.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class ActiveSubstancesFilter : PrintingFilterBase
    {
        public List<Guid> ActiveSubstanceIds { get; set; }

        public int? IsLocked { get; set; }

        public Guid? NationalSupplyId { get; set; }

        public Guid? SupplyId { get; set; }

    }
}
