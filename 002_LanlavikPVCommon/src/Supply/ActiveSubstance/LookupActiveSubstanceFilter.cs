using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>Filter of the active substances: referential, user or both, all or by ids.</summary>
    public class LookupActiveSubstanceFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public DataKinds DataKinds { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }
    

        public HashSet<Guid> SelectedKeys { get; set; }

        /// <summary>The substances already used by the phyto being edited: left out of the list.</summary>
        public List<Guid> AffectedActiveSubstanceIds { get; set; }
    }
}
