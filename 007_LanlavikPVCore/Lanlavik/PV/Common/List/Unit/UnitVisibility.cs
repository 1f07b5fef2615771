/*
 * Records, for one unit Guid, whether it is used for supply, harvest, equipment and plot, held as
 * four int flags rather than bools.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class UnitVisibility
    {
        public Guid UnitId { get; set; }

        public int IsSupplyUsed { get; set; }

        public int IsHarvestUsed { get; set; }

        public int IsEquipmentUsed { get; set; }

        public int IsPlotUsed { get; set; }
    }
}
