using System;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    /// <summary>A phyto product used below its minimal (reference) dose on a plot of an action: the dose used, the
    /// reference and the drench volume per ha (-1 when the action has none), with the units to show them in.</summary>
    public class RefDoseInfo
    {
        public Guid ActionId { get; set; }

        public Guid PlotId { get; set; }

        public Guid PhytoId { get; set; }

        public string PhytoName { get; set; }

        public decimal RefDose { get; set; }

        public decimal UsedDose { get; set; }

        public decimal DrenchVolumeByHa { get; set; }

        /// <summary>The unit of the doses.</summary>
        public string UnitSymbol { get; set; }

        /// <summary>The unit of the supply.</summary>
        public string SupplyUnitSymbol { get; set; }
    }
}
