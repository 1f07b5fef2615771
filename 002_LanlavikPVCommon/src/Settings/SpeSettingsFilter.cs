using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Filter of the spreading settings: a domain, its farms or the domain-wide rows (no farm), and a kind.</summary>
    public class SpeSettingsFilter : FilterBase
    {
        public int DomainId { get; set; }

        public List<Guid> FarmIds { get; set; }

        /// <summary>The domain-wide settings, those with no farm.</summary>
        public bool FarmNull { get; set; }

        public SPESettingsKind? SPESettingsKind { get; set; }
    }
}
