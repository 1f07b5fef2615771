using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Filter of the fertilization groups of a lookup list.</summary>
    public class LookupFertiGroupFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public List<FertiGroupKind> FertiGroupKinds { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }

    }
}
