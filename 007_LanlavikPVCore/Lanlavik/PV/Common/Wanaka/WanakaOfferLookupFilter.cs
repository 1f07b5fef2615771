using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    public class WanakaOfferLookupFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public bool LoadingDomainOffers { get; set; }
    }
}
