using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>Filter of the leaf analyses a lookup offers: ids and farm groups (null for all), visible and hidden ones, a text in the name.</summary>
    public class LookupLeafAnalysisFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public HashSet<Guid> Ids { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public bool ShowVisible { get; set; } = true;

        public bool ShowHidden { get; set; } = true;


        /// <summary>Analyses never shown.</summary>
        public HashSet<Guid> ToHide { get; set; }

        /// <summary>Analyses shown whatever the other criteria.</summary>
        public HashSet<Guid> ToShow { get; set; }
    }
}
