/*
 * Criteria for equipment repartitions on top of FilterBase: a list of equipment ids and a
 * non-nullable harvest year id.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Filter of the equipment repartitions.</summary>
    public class EquipmentRepartitionFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<Guid> EquipmentIds { get; set; }

        public Guid HarvestYearId { get; set; }
    }
}
