/*
 * Carries the criteria given to a phyto composition query: a list of phyto ids, a unit, an
 * optional lock state and an optional national supply.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Filter of the compositions (active substances) of phytos.</summary>
    public class PhytoCompositionFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<Guid> PhytoIds { get; set; }

        public Guid UnitId { get; set; }

        public bool? IsLocked { get; set; }

        public System.Guid? NationalSupplyId { get; set; }
    }
}
