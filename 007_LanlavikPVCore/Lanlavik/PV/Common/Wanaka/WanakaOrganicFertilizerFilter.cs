using System;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>Filter of the organic fertilizer lookup of a Wanaka order: the fertilizers of one offer, or all of them.</summary>
    public class WanakaOrganicFertilizerFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>The offer whose fertilizers are listed; empty lists every fertilizer.</summary>
        public Guid WanakaOfferId { get; set; }
    }
}
