using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Filter of the nitrogen fertilizer kinds: all, by ids or a text the name starts with.</summary>
    public class LookupNitrogenFertilizerKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public HashSet<int> IdsToLoad { get; set; }

    

        public HashSet<int> SelectedKeys { get; set; }
    }
}
