using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the risk phrases: a text the code starts with or the phrase contains (and a version), or the phrases of some supplies.</summary>
    public class LookupRiskPhraseFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LoadingLevel LoadingLevel { get; set; }

        public HashSet<int> IdsToLoad { get; set; }

        public string FilterValue { get; set; }

        public Lanlavik.PV.Core.Supply.RiskAndSecurityPhraseVersions? Version { get; set; }

        public List<Guid> SupplyIds { get; set; }
    }
}
