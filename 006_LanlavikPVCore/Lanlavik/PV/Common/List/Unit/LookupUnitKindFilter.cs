namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>Filter of the unit kinds a lookup list offers: those among the displayable kinds (None: every
    /// kind).</summary>
    public class LookupUnitKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<UnitKinds>
    {
        public UnitKinds DisplayableUnitKinds { get; set; }
    }
}
