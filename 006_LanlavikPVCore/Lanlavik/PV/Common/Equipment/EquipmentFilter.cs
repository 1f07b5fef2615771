/*
 * Criteria for selecting equipment, extending FilterBase with a mode, the info levels to load, an
 * optional harvest year and a list of equipment ids.
 */
using System;
using Lanlavik.PV.Common.List.Unit;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Filter of the equipments.</summary>
    public class EquipmentFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public EquipmentMode EquipmentMode { get; set; }

        public EquipmentInfoLevels EquipmentInfoLevels { get; set; }

        public Guid? HarvestYearId { get; set; }

        public List<Guid> EquipmentIds { get; set; }
    }
}
