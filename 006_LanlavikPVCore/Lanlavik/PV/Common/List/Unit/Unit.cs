using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>A unit of measure of the farm's lists: kind, symbol, conversion to the kind's base unit and where it is used (1 = yes).</summary>
    public class Unit
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public UnitKinds UnitKind { get; set; }

        public string Symbol { get; set; }

        /// <summary>Factor to the base unit of the kind; must be above 0.</summary>
        public decimal Conversion { get; set; }

        public int IsEquipmentUsed { get; set; }

        public int IsHarvestUsed { get; set; }

        public int IsSupplyUsed { get; set; }

        public int IsPlotUsed { get; set; }

        public string Code { get; set; }

        /// <summary>1 when the unit comes from the referential.</summary>
        public short IsReferential { get; set; }

        /// <summary>The system of units it belongs to.</summary>
        public UnitSystemKind UnitSystemKind { get; set; }

        /// <summary>What the unit is used for.</summary>
        public UnitUsageKinds UnitUsage { get; set; }
    }
}
