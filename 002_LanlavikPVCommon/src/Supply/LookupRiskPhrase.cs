using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A risk phrase of the referential (PV_System.RiskPhrase) as a lookup lists it.</summary>
    public class LookupRiskPhrase
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Phrase { get; set; }

        public Lanlavik.PV.Core.Supply.RiskAndSecurityPhraseVersions? Version { get; set; }
    }
}
