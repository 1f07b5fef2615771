namespace Lanlavik.PV.Common.Economic.Equipment
{
    /// <summary>A unit an equipment price is given per (the hour or the farm's surface unit), with its symbol.</summary>
    public class LookupEquipmentPriceUnitKind
    {
        /// <summary>The unit's keyword (<see cref="LookupEquipmentPriceUnitKindKeyword"/>).</summary>
        public short Id { get; set; }

        public string UnitSymbol { get; set; }
    }
}
