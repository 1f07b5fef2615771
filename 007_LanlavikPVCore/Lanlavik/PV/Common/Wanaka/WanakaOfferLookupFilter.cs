using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    public class WanakaOfferLookupFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public bool LoadingDomainOffers { get; set; }

        /// <summary>The offers the pick-list leaves out (those other rows already use); null hides none.</summary>
        public HashSet<Guid?> HiddenOfferIds { get; set; }
    }
}
