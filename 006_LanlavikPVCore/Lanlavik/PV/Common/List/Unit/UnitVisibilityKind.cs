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
        // Names the List, Unit settings and crop screens give: a unit shown at all (Visible, VisibleOnly, Enabled,
        // ActiveMarked, VisibleOnConsultationAndDataEntry), any visibility (All, as None); a unit offered for adding and
        // one of limited visibility have numbers chosen past the others.
        ActiveMarked = UnitUsed,
        AddNew = 32,
        All = None,
        Enabled = UnitUsed,
        LimitedVisibility = 64,
        Visible = UnitUsed,
        VisibleOnConsultationAndDataEntry = UnitUsed,
        VisibleOnly = UnitUsed
    }
}
