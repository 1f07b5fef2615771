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
        // Names the supply, fertilizing and economic screens use; the next free bits.
        All = 32,
        AllUsers = 64,
        Both = 128,
        Current = 256,
        CurrentUser = 512,
        Default = 1024,
        Harvest = 2048,
        Local = 4096,
        NotHidden = 8192,
        OnlyEntity = 16384,
        SupplyUsageAndVisible = 32768,
        Used = 65536,
        VISIBLE = 131072,
        Visible = 262144,
        VisibleForCurrentCompany = 524288,
        VisibleUnit = 1048576,
        UnitVisibilityInApplications = 2097152,
        VisibleWorkingUnit = 4194304
    }
}
