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
        VisibleWorkingUnit = 4194304,
        /// <summary>The grouped plot input's yield units: the principal units and the hidden ones (the next free bit).</summary>
        PrincipalAndHidden = 8388608,
        // Names the List, Unit settings and crop screens give: a unit shown at all (Visible, VisibleOnly, Enabled,
        // ActiveMarked, VisibleOnConsultationAndDataEntry), any visibility (All, as None); a unit offered for adding and
        // one of limited visibility have numbers chosen past the others.
        ActiveMarked = UnitUsed,
        AddNew = 16777216,
        Enabled = UnitUsed,
        LimitedVisibility = 33554432,
        VisibleOnConsultationAndDataEntry = UnitUsed,
        VisibleOnly = UnitUsed,
        // The settings screens' names: the units offered to every company, those of the current company only, the
        // disabled ones (the next free bits).
        Public = 67108864,
        Private = 134217728,
        Disabled = 268435456,
        // The plot screen's names: the visible units, the units visible in the plot parameters, and the calculation units of
        // both the application and the technical data (the next free bits).
        IsVisible = Visible,
        IsVisibleInPlotParams = 536870912,
        ApplicativeAndTechnical = 1073741824,
        // The map labels' unit sets (the AP environment types, the crop, treatment and irrigation units, the states'):
        // never combined with another kind, and no bit is left, so each is the top bit with a number of its own; such
        // values are never a combination of the flag kinds.
        TypeAPEnvironment = unchecked((int)0x80000000) | 1,
        CultureTraitementIrrigation = unchecked((int)0x80000000) | 2,
        States = unchecked((int)0x80000000) | 3,
        // The plot load tests' names: the units shown for the crop practices and for the crop inventory (the next values
        // past the last).
        OptimaCropPractice = unchecked((int)0x80000000) | 4,
        CropInventory = unchecked((int)0x80000000) | 5
    }
}
