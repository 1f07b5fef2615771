using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A safety phrase of the referential (PV_System.SafetyPhrase) as a lookup lists it.</summary>
    public class LookupSafetyPhrase
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Phrase { get; set; }

        public Lanlavik.PV.Core.Supply.RiskAndSecurityPhraseVersions? Version { get; set; }
    }
}
