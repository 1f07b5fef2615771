using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.TreatmentKind
{
    /// <summary>Filter of the treatment kinds (every treatment kind of the domain is listed).</summary>
    public class LookupTreatmentKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    

        public HashSet<Guid> IdsToLoad { get; set; }
    }
}
