using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the risk phrases: a text the code starts with or the phrase contains (and a version), or the phrases of some supplies.</summary>
    public class LookupRiskPhraseFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public HashSet<int> IdsToLoad { get; set; }

        public Lanlavik.PV.Core.Supply.RiskAndSecurityPhraseVersions? Version { get; set; }

        public List<Guid> SupplyIds { get; set; }
    

        /// <summary>The phrases already used by the supply: left out of the list.</summary>
        public List<int> RiskPhrasesEverUsedIds { get; set; }
    }
}
