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
        Phyto = 3
    }
}
