namespace Lanlavik.PV.Common.Economic.Equipment
{
    /// <summary>Filter of the equipment price unit lookup (its two units are always listed).</summary>
    public class LookupEquipmentPriceUnitKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
