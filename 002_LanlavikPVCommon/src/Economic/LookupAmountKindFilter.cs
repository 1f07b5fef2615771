using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>Filter of the amount kinds of a lookup list.</summary>
    public class LookupAmountKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public List<int> IdsToLoad { get; set; }
    }
}
