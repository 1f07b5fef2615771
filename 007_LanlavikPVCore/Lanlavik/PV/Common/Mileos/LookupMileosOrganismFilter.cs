namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>Filter of the Mileos producer organism lookup: the organisms of one country (its ISO code, e.g. "FRA").</summary>
    public class LookupMileosOrganismFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<string>
    {
        public string Country { get; set; }
    }
}
