using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.Methanation
{
    public class LookupOFAGMethanationKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    

        public HashSet<int> IdsToLoad { get; set; }

        /// <summary>The kinds already used by the methanation rows: left out of the list.</summary>
        public HashSet<int> UsedOFAGMethanationKindIds { get; set; }
    }
}
