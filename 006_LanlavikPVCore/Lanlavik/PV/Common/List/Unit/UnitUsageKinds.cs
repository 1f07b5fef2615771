namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// What a unit is used for (PV.Unit.UnitUsageCode): the conversions of the units of one usage are read together.
    /// </summary>
    public enum UnitUsageKinds
    {
        None = 0,
        /// <summary>The units of the products (supplies, harvests), converted to their reference unit.</summary>
        ReferenceProductUnit = 1,
        ComponentData = 2,
        Phyto = 3,
        // The usages the supply, fertilizing and economic DALs name; the numbers past Phyto are chosen here.
        Reference = ReferenceProductUnit,
        PhytoApplication = Phyto,
        PhytoUnitUseUsage = Phyto,
        Supply = 4,
        Supplies = Supply,
        Fertilizer = 5,
        FertiUnits = Fertilizer,
        FertilizerStock = 6,
        Denominator = 7,
        Surface = 8,
        Purchase = 9,
        EconomicKind = 10,
        EquipmentCostPrice = 11,
        PlotMaintenanceUnit = 12,
        All = 13
    }
}
