using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class UnitVisibility
    {
        public Guid UnitId { get; set; }

        public bool IsSupplyUsed { get; set; }

        public bool IsHarvestUsed { get; set; }

        public bool IsEquipmentUsed { get; set; }

        public bool IsPlotUsed { get; set; }
    }
}
