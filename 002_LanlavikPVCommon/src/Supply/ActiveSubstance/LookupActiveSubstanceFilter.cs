using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>Filter of the active substances: referential, user or both, all or by ids.</summary>
    public class LookupActiveSubstanceFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LoadingLevel LoadingLevel { get; set; }

        public DataKinds DataKinds { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }
    }
}
