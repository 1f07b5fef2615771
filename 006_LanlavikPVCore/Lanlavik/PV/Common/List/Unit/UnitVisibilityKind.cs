using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>Where a unit of the lists is shown (PV.UnitVisibility), as flags: a unit shown at all, then one flag a list
    /// it is offered in (equipment, harvests, supplies, plots).</summary>
    [Flags]
    public enum UnitVisibilityKind
    {
        None = 0,
        UnitUsed = 1,
        EquipmentUnitUsed = 2,
        HarvestUnitUsed = 4,
        SupplyUnitUsed = 8,
        PlotUnitUsed = 16,
        /// <summary>No visibility asked for: the units whatever their visibility (the ferti initialisation's seed units).</summary>
        Simple = None,
        UnitVisibilityInApplications = 32,
        Visible = 64,
        VisibleWorkingUnit = 128
    }
}
