using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipmentFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public List<Guid> FarmGroupIds { get; set; }

        public bool UsedActionOnly { get; set; }

        public Guid HarvestYearId { get; set; }
    }
}
