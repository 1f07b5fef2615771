namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The kinds of benefit (service) given to a farm, by their BenefitKind id (PV.Farm_HarvestYear_BenefitKind): the
    /// advice list shows one column a kind. The ids are not in the first commit: numbered here in the advice's order.
    /// </summary>
    public enum CommonEntityTypePV
    {
        Parcel = 1,
        ManuPlan = 2,
        Fertiliser = 3,
        Phyto = 4,
        TraceabiliteMemo = 5,
        PAC = 6,
        MO = 7,
        ZNT = 8,
        EquilibreEconomiqueIndividuel = 9,
        OAD = 10,
        DDF = 11
    }
}
