using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Filter of the object kinds a legend may show.</summary>
    public class LookupObjectKindFilter : LookupFilterBase<LookupObjectKindKey>
    {
    }
}
