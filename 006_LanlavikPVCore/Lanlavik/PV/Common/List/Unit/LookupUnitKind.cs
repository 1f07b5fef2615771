namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>A kind of unit (PV_System.UnitKind) in a lookup: its name, its order in the lists and the symbol of its
    /// reference unit (the one the values of the kind are converted to).</summary>
    public class LookupUnitKind
    {
        /// <summary>The kind (the key of the lookups).</summary>
        [Lanlavik.Data.Key]
        public UnitKinds Kind { get; set; }

        public string Name { get; set; }

        public int OrderNumber { get; set; }

        public string ReferenceUnitSymbol { get; set; }
    }
}
