namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Filter of the farms' environmental certification lookup.</summary>
    public class LookupEnvironmentalCertificationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
