namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the customisable concepts: the ids asked for, else all of them.</summary>
    public class LookupConceptFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
